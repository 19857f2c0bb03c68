/*
 * Exports a PDF payslip for each selected payment into the folder of the configured file path. The
 * report template and the file-name pattern depend on the company stamp name: two stamp names get
 * their own patterns, and every other stamp gets a default pattern. An existing file is never
 * overwritten; a numeric suffix is added until the name is free. Each report is generated into a
 * stream, copied to disk, and checked for existence.
 */
using System;
using System.IO;
using Soneta.Business;
using Soneta.Types;
using Soneta.Place;
using Soneta.Kadry;
using Soneta.Core;
using Soneta.Business.UI;
using Soneta.Tools;
using dorbenor.tools.UI;
using System.Reflection;
using System.Threading;
using dorbenor.tools.UI.Params;
using Microsoft.Extensions.DependencyInjection;

[assembly: Worker(typeof(dorbenor.tools.Workers.PasekWyplat), typeof(Wyplata))]
namespace dorbenor.tools.Workers
{
   public class PasekWyplat
   {
      [Context]
      public PasekWyplatParams @params { get; set; }

      [Context]
      public Wyplata[] Wyplaty { get; set; }

      /// <summary>
      /// Produces one file per payment in Wyplaty, in their given order.
      /// </summary>
      [Action("DorbeNor Tools\\Drukuj Paski Wypłat", Mode = ActionMode.Progress | ActionMode.Normal)]
      public void GeneruWydrukPaskaWyplat()
      {
         foreach (Wyplata pasek in Wyplaty)
         {
            // Templates are read from a "Wydruk" folder next to the executing assembly.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            var pieczatka = pasek.Session.Get<CoreModule>().Config.Firma.Pieczątka.Nazwa;

            string fileName;
            // The report context holds only this payment, so each PDF covers a single payslip.
            var sourceContext = Context.Empty.Clone(pasek.Session);
            sourceContext.Set(pasek);

            var reportService = pasek.Session.GetRequiredService<IReportService>();
            ReportResult reportRes = new ReportResult
            {
               Context = sourceContext,
               Target = ReportTargets.File,
               OutputFormat = ReportFormats.Pdf
            };
            
            switch(pieczatka)
            {
               case "GOOGLE POLAND SP. Z O.O.":
                   reportRes.TemplateFileName = Path.Combine(path, "Wydruk", "wyplata pasek z adresem_Google_Ik.aspx");
                   // n starts at 1, so the first name taken gives a "_2" suffix; the name uses the
                   // ZUS month of the payroll list, padded to two digits (month 3 becomes "03").
                   int n= 1;
                   fileName =Path.Combine(Path.GetDirectoryName(this.@params.Plik), $"{pasek.Pracownik.Kod}_{pasek.ListaPlac.MiesiacZUS.Month:D2}_{pasek.ListaPlac.MiesiacZUS.Year}_payslip.pdf");

                   while( File.Exists(fileName))
                   {
                       n++;
                       fileName =Path.Combine(Path.GetDirectoryName(this.@params.Plik), $"{pasek.Pracownik.Kod}_{pasek.ListaPlac.MiesiacZUS.Month:D2}_{pasek.ListaPlac.MiesiacZUS.Year}_payslip_{n}.pdf");
                   }
                   break;
               case "GARRIREN POLAND SPÓŁKA Z OGRANICZONĄ ODPOWIEDZIALNOŚCIĄ":
                   // The employee's record as of today supplies the identity document series and
                   // number when no PESEL is set.
                   var dok = pasek.Pracownik[Date.Today];
                   string pesel;
                   if(string.IsNullOrEmpty(pasek.Pracownik.PESEL))
                         pesel =dok.Dokument.SeriaNumer;
                   else
                         pesel = pasek.Pracownik.PESEL;
                   reportRes.TemplateFileName = Path.Combine(path, "Wydruk", "wyplata pasek z adresem.aspx");
                   // Starts at 0, so the first name taken gives "-1", then "-2", and so on.
                   int m= 0;
                   fileName =Path.Combine(Path.GetDirectoryName(this.@params.Plik), $"{pasek.Pracownik.NazwiskoImię}_{pesel}_{pasek.Data.Month:D2}-{pasek.Data.Day:D2}-{pasek.Data.Year}.pdf");
                   while( File.Exists(fileName))
                   {
                       m++;
                       fileName =Path.Combine(Path.GetDirectoryName(this.@params.Plik), $"{pasek.Pracownik.NazwiskoImię}_{pesel}_{pasek.Data.Month:D2}-{pasek.Data.Day:D2}-{pasek.Data.Year}-{m}.pdf");
                   }
                   break;
               default:
                   reportRes.TemplateFileName = Path.Combine(path, "Wydruk", "wyplata pasek z adresem.aspx");
                   int i = 0;
                   // The default name uses the employee code and the payment date as
                   // month-day-year.
                   fileName = Path.Combine(Path.GetDirectoryName(this.@params.Plik), $"{pasek.Pracownik.Kod}_{pasek.Data.Month:D2}-{pasek.Data.Day:D2}-{pasek.Data.Year}.pdf");
                   while(File.Exists(fileName))
                   {
                       i++;
                       fileName = Path.Combine(Path.GetDirectoryName(this.@params.Plik), $"{pasek.Pracownik.Kod}_{pasek.Data.Month:D2}-{pasek.Data.Day:D2}-{pasek.Data.Year}-{i}.pdf");
                   }
                   break;
            }

            //Perform a small pause to ensure that created stream is already ready to be used in next steps - workaround for sometimes occuring Objectdisposed.
            Thread.Sleep(500);
            // The stream is disposed at the end of each loop pass, after it has been saved.
            using var streamW = reportService.GenerateReport(reportRes);
            SaveOnDisk(fileName, streamW);
         }
      }

      private static void SaveOnDisk(string filepath, Stream streamW)
      {
         using (var fileStream = File.Create(filepath))
         {
            // Rewinds so the copy starts from the first byte, wherever generation left the
            // position.
            streamW.Seek(0, SeekOrigin.Begin);
            CoreTools.StreamCopy(streamW, fileStream);
            fileStream.Flush();
         }

         // The existence check after the copy turns a missing file into an exception for this
         // payslip, which stops the remaining payments.
         if (!File.Exists(filepath))
            throw new Exception("Nie udało się wygenerować paska");
      }
   }
}
