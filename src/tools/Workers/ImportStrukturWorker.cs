/*
 * Rebuilds an organizational structure from an Excel sheet in which each data row pairs an
 * employee code in the first column with a manager code in the third. Import first checks the
 * chosen file, then ReadFile turns the rows into resolved employee and manager pairs, and
 * OrderRows sorts them. Inside one transaction it can clear the structure first. For each pair it
 * then makes sure a manager element with its "E" staff child exists, removes the employee's links
 * to other elements, and links the employee to that staff child. The session is saved after the
 * transaction commits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.Deklaracje;
using Soneta.Kadry;
using Soneta.Tools;
using dorbenor.tools.UI.Params;
using ExcelDataReader;
using Trace=System.Diagnostics.Trace;
using Soneta.Types;
using System.Security.AccessControl;

[assembly: Worker(typeof(dorbenor.tools.Workers.ImportStrukturWorker), typeof(StrukturaOrganizacyjna))]
namespace dorbenor.tools.Workers
{
   /// <summary>
   /// Worker attached to the organizational structure; its context properties are filled in before
   /// the action runs.
   /// </summary>
   public class ImportStrukturWorker
   {
      [Context]
      public Login Login { get; set; }

      /// <summary>
      /// Supplies the file path, the structure name, the element definition name, and whether to
      /// clear the structure before updating.
      /// </summary>
      [Context]
      public ImportStrukturParams Params { get; set; }

      #region Private methods
      /// <summary>
      /// Returns only the rows whose employee and manager codes both resolve to existing employees;
      /// unresolved rows are written to the trace and skipped, never thrown.
      /// </summary>
      private StrukturaRow[] ReadFile(ISessionable session, string plik)
      {

         // Sharing ReadWrite lets the sheet be read even while another process holds it open for
         // writing.
         using(var stream = File.Open(plik, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
         {
            var dataRows=new List<StrukturaRow>();

            // A path containing ".xlsx" anywhere gets the Open XML reader; every other path is
            // read as a binary .xls workbook.
            using var package = plik.Contains(".xlsx") ? ExcelReaderFactory.CreateOpenXmlReader(stream): ExcelReaderFactory.CreateBinaryReader(stream);

            var dataSet = package.AsDataSet();
            if(dataSet.Tables.Count!=1)
               throw new Exception("Nieprawidłowa liczba tabel");

            var wsheet = dataSet.Tables[0];
            // At least two rows are needed, a header plus one data row.
            if(wsheet.Rows.Count<2)
               throw new Exception("Nieprawidłowa liczba wierszy");

            // Skip(1) drops the header row, so rows[0] is the sheet's second line.
            var rows = wsheet.Rows.Cast<DataRow>().Skip(1).ToArray();
            KadryModule kadry = KadryModule.GetInstance(session);

            for(int i=0; i<rows.Length; i++)
            {
               var currentRow = rows[i];
               var ewId = currentRow[0].ToString();
               // Column 1 is not read; the manager code comes from column 2.
               var kmId = currentRow[2].ToString();
               var row = new StrukturaRow() {
                   Pracownik=kadry.Pracownicy.WgKodu[ewId],
                   Kierownik = kadry.Pracownicy.WgKodu[kmId]
               };
               // The employee is checked first, so a row with both codes missing logs only the
               // employee message.
               if(row.Pracownik==null)
               {
                  Trace.WriteLine("Nie znaleziono pracownika o kodzie\t"+ewId, "Import Struktury");
               }
               else if(row.Kierownik==null)
               {
                  Trace.WriteLine("Nie znaleziono kierownika o kodzie\t"+kmId, "Import Struktury");
               }
               else
               {
                  row.Linia=i+1+1;
                  dataRows.Add(row);
               }
            }
            return dataRows.ToArray();
         }
      }

      /// <summary>
      /// One resolved sheet row: the employee, their manager, and the sheet line it came from.
      /// </summary>
      class StrukturaRow
      {
         public Pracownik Pracownik { get; set; }
         public Pracownik Kierownik { get; set; }
         public int Linia { get; set; }
      }


      private StrukturaRow[] OrderRows(StrukturaRow[] rows)
      {
         var rowsList=new List<StrukturaRow>(rows);
         rowsList.Sort(Comparison);
         return rowsList.ToArray();
      }

      /// <summary>
      /// Puts row1 before row2 when row1's employee is row2's manager, and after it when row2's
      /// employee is row1's manager; any other pair compares equal.
      /// </summary>
      private int Comparison(StrukturaRow row1, StrukturaRow row2)
      {
         if(row1.Pracownik.Kod==row2.Kierownik.Kod)
            return -1;
         if(row1.Kierownik.Kod==row2.Pracownik.Kod)
            return 1;
         return 0;
      }

      /// <summary>
      /// Removes depth-first: every child subtree goes first, then this element's links, then the
      /// element itself.
      /// </summary>
      private void UsunElement(ElementStrukturyOrganizacyjnej element)
      {
         foreach(ElementStrukturyOrganizacyjnej subelement in element.Elementy)
         {
            UsunElement(subelement);
         }
         foreach(var powiazanie in element.Powiązania)
         {
            powiazanie.Delete();
         }
         element.Delete();
      }

      private void WyczyscStrukture(StrukturaOrganizacyjna struktura)
      {
         foreach(ElementStrukturyOrganizacyjnej element in struktura.Root.Elementy)
            UsunElement(element);

         // Throws if any element is still present after deletion, which aborts the import before
         // any rows are added.
         if(!struktura.Root.WszystkieElementy.IsEmpty)
            throw new Exception("Nie udało się usunąć elementów struktury organizacyjnej");
      }

      /// <summary>
      /// Creates a manager element under root, coded with the manager's code, and an "E"-prefixed
      /// staff child below it (code "K1" gives "EK1"). The manager is linked to the manager
      /// element, and that element is returned.
      /// </summary>
      private ElementStrukturyOrganizacyjnej DodajElement(CoreModule core, ElementStrukturyOrganizacyjnej root, DefinicjaElementuStrukturyOrganizacyjnej def, StrukturaRow row)
      {
         var kierElem=new ElementStrukturyOrganizacyjnej(root);
         core.ElementyStrOrg.AddRow(kierElem);
         kierElem.Definicja=def;
         kierElem.Nazwa=row.Kierownik.Kod;
         kierElem.Kod=row.Kierownik.Kod;

         var pracElem = new ElementStrukturyOrganizacyjnej(kierElem);
         core.ElementyStrOrg.AddRow(pracElem);
         pracElem.Definicja=def;
         pracElem.Nazwa="E"+row.Kierownik.Kod;
         pracElem.Kod="E"+row.Kierownik.Kod;

         var powiazanie = new PowiązanieStrukturyOrganizacyjnej(kierElem, row.Kierownik);
         core.PowiazaniaStrOrg.AddRow(powiazanie);

         return kierElem;
      
      }
      /// <summary>
      /// Adds a link between the element and the source through the element's own session.
      /// </summary>
      private void DodajPowiazanie(ElementStrukturyOrganizacyjnej kierownik, IŹródłoPowiązaniaStrukturyOrganizacyjnej zrodlo)
      {
         var powiazanie = new PowiązanieStrukturyOrganizacyjnej(kierownik, zrodlo);
         kierownik.Session.Get<CoreModule>().PowiazaniaStrOrg.AddRow(powiazanie);
      }
      #endregion

      #region Actions

      [Action("Aktualizuj...", Target=ActionTarget.Module, Icon=ActionIcon.Recalculate)]
      public object Import()
      {
         // Returns a message rather than throwing; the extension check is case-sensitive, so
         // ".XLS" is rejected.
         if(string.IsNullOrEmpty(Params.Plik))
            return new MessageBoxInformation("", "Nie wybrano pliku");
         if(!Params.Plik.EndsWith(".xls") && !Params.Plik.EndsWith(".xlsx"))
            return new MessageBoxInformation("", "Niepoprawne rozszerzenie pliku");

         using(Session session = Login.CreateSession(false, true))
         {
            var irows=ReadFile(session, Params.Plik);
            
            var rows=OrderRows(irows);

            var core = CoreModule.GetInstance(session);
            // Every structure change for all rows runs in this one transaction, which commits only
            // after the last row.
            using(ITransaction trans = session.Logout(true))
            {
               var struktura = core.StrukturyOrg.WgNazwy[Params.Struktura.Nazwa];
               var def = core.DefElStrukturOrg.WgStruktura[struktura, Params.Definicja.Nazwa];
               // Clearing happens only after the structure and definition have been looked up by
               // name.
               if(Params.WyczyscPrzedAktualizacja)
                  WyczyscStrukture(struktura);

               for(int i=0; i<rows.Length; i++)
               {
                  var row=rows[i];
                  // Reports progress as a fraction of the rows: with 4 rows, i = 0 gives 25% and i
                  // = 3 gives 100%.
                  Trace.WriteLine(new Percent((i+ decimal.One)/rows.Length), "Progress");

                  // Searches every sub-element of the structure for one coded with the manager's
                  // code that holds its "E" staff element. A new pair is created only when none exists.
                  var kier=struktura.WszystkieElementy.Cast<ElementStrukturyOrganizacyjnej>().SelectMany(s=>s.WszystkieSubElementy).ToArray().FirstOrDefault(f=>f.Kod==row.Kierownik.Kod && f.WszystkieSubElementy.Any(e=>e.Kod=="E"+f.Kod));
                  
                  if(kier==null)
                  {
                     kier=DodajElement(core, struktura.Root, def, row);
                  }
                  // Finds links of this employee held by elements whose code differs from the
                  // employee's code; they are removed so the employee ends up linked only under
                  // the current manager.
                  var powiazania=struktura.WszystkieElementy.Cast<ElementStrukturyOrganizacyjnej>().SelectMany(x=>x.Powiązania).Where(f=>((Pracownik)f.Zrodlo).Kod==row.Pracownik.Kod && f.Element.Kod!=row.Pracownik.Kod).ToArray();
                  if(powiazania.Length!=0)
                     UsunPowiazania(session, powiazania);

                  // The "E" staff element created by DodajElement.
                  var pracElem=kier.WszystkieSubElementy.First(e=>e.Kod=="E"+kier.Kod);
                  // Links by object identity, so running the same sheet again adds no duplicate
                  // link.
                  if(pracElem.Powiązania.All(s => (object)s.Zrodlo!=(object)row.Pracownik))
                     DodajPowiazanie(pracElem, row.Pracownik);
               }
               trans.Commit();
            }
            session.Save();
            return "Zaktualizowano strukturę";
         }
      }

      /// <summary>
      /// Deletes the given links inside their own nested transaction, committed before the row loop
      /// continues.
      /// </summary>
      private void UsunPowiazania(Session session, PowiązanieStrukturyOrganizacyjnej[] powiazania)
      {
         using(ITransaction trans = session.Logout(true))
         {
            Array.ForEach(powiazania, powiązanieStrukturyOrganizacyjnej => powiązanieStrukturyOrganizacyjnej.Delete());
            trans.Commit();
         }
      }
      #endregion
   }
}
