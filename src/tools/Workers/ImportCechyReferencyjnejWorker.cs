/*
 * Registered as a worker for Pracownik; imports history feature values from an Excel sheet. The
 * import action first reads every sheet row into a list and fails as a whole on any unreadable
 * row. It then handles each row in its own session and edit transaction and saves that row before
 * moving to the next. Params.TypCechy decides whether the value is a structure element code, an
 * employee code or a plain value. Each row's result or error is written to Trace.
 */
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Types;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using dorbenor.tools.UI.Params;
using dorbenor.tools.Dto;
using dorbenor.tools.ExcelObject;
using dorbenor.tools.UI.Enums;

[assembly: Worker(typeof(dorbenor.tools.Workers.ImportCechyReferencyjnejWorker), typeof(Pracownik))]
namespace dorbenor.tools.Workers
{
    public class ImportCechyReferencyjnejWorker
    {
        /// <summary>
        /// Filled from the action's context with the import parameters and the current session.
        /// </summary>
        [Context]
        public ImportCechyWorkerReferencyjnejParams Params { get; set; }
        [Context]
        public Session SessionProp { get; set; }

        [Action("DorbeNor Tools\\Import cechy referencyjnej", Mode = ActionMode.SingleSession | ActionMode.Progress)]
        public void Import()
        {
            var importModel = GetListFromExcel();

            foreach (var item in importModel)
            {
                try
                {
                    // A fresh session per row, so a failed row is not saved while rows before it
                    // stay saved.
                    using (var session = SessionProp.Login.CreateSession(false, false))
                    {
                        KadryModule kadryModule = KadryModule.GetInstance(session);
                        using (var t = session.Logout(true))
                        {
                            Pracownik pracownik = kadryModule.Pracownicy.WgKodu[item.KodPracownika];
                            string nazwaCechy = item.NazwaCechy;
                            Date data = item.Data;
                            string wartosc = item.Wartosc;
                            // Looked up for every row, not only when the value is an employee
                            // code.
                            Pracownik pracownikCecha = kadryModule.Pracownicy.WgKodu[item.Wartosc];

                            if (Params.TypCechy == TypCechy.HistorycznaCechaReferencyjnaStruktury)
                            {
                                CoreModule coreModule = CoreModule.GetInstance(session);
                                // The structure is found by the name of the JakaStruktura
                                // parameter and the element by the row's value as its code;
                                // FirstOrDefault gives null when no element matches.
                                StrukturaOrganizacyjna strukturaOrg = coreModule.StrukturyOrg.WgNazwy[Params.JakaStruktura.ToString()];
                                ElementStrukturyOrganizacyjnej struktura = coreModule.ElementyStrOrg.WgKodu[strukturaOrg, wartosc].FirstOrDefault();

                                var cechaStruktury = (HistoryFeature)pracownik.Features[nazwaCechy];

                                // A missing feature is only traced: the assignment is skipped and
                                // the row still commits.
                                if (cechaStruktury == null)
                                    Trace.WriteLine("Brak cechy \"Struktura raportowa\"");


                                if (cechaStruktury != null)
                                    cechaStruktury[data] = struktura;

                                Trace.WriteLine($"Pracownik: {pracownik.ImięNazwisko}" +
                                                $"| NAZWA CECHY: {nazwaCechy}" +
                                                $"| WARTOŚĆ CECHY: {struktura}", "CECHA REFERENCYJNA HISTORYCZNA STRUKTURY");
                            }

                            // The employee found by the value code becomes the feature value at
                            // the row's date.
                            if (Params.TypCechy == TypCechy.HistorycznaCechaReferencyjnaPracownika)
                            {
                                var cecha = (HistoryFeature)pracownik.Features[nazwaCechy];
                                if (cecha == null)
                                    Trace.WriteLine("Brak cechy");

                                if (cecha != null)
                                    cecha[data] = pracownikCecha;

                                Trace.WriteLine($"Pracownik: {pracownik.ImięNazwisko}" +
                                                $"| NAZWA CECHY: {nazwaCechy}" +
                                                $"| WARTOŚĆ CECHY: {wartosc}", "CECHA REFERENCYJNA HISTORYCZNA PRACOWNIKA");
                            }

                            if (Params.TypCechy == TypCechy.HistorycznaCecha)
                            {
                                var cecha = (HistoryFeature)pracownik.Features[nazwaCechy];
                                if (cecha == null)
                                    Trace.WriteLine("Brak cechy");

                                var pracownikDef = BusinessModule.GetInstance(session).FeatureDefs.ByName["Pracownicy", nazwaCechy];
                                // Date features receive the value parsed as a Date; all other
                                // features receive the raw string.
                                if (pracownikDef.TypeNumber == FeatureTypeNumber.Date)
                                {
                                    if (cecha != null)
                                        cecha[data] = Date.Parse(wartosc);
                                }
                                else
                                {
                                    if (cecha != null)
                                        cecha[data] = wartosc;
                                }
                                Trace.WriteLine($"Pracownik: {pracownik.ImięNazwisko}" +
                                                $"| NAZWA CECHY: {nazwaCechy}" +
                                                $"| WARTOŚĆ CECHY: {wartosc}", "CECHA HISTORYCZNA PRACOWNIKA");
                            }
                            t.Commit();
                        }
                        // Runs after the using block has committed the transaction, persisting
                        // this row on its own.
                        session.Save();
                    }
                }
                catch (Exception e)
                {
                    // Errors from any step, including lookups and parsing, are logged under the
                    // Błędy category, and the loop continues with the next row.
                    Trace.WriteLine($"Nie wczytano - pracownika: {item.KodPracownika}, data: {item.Data}, kod strukruy {item.Wartosc} - błąd {e.Message}", "Błędy");
                }
            }

        }

        private System.Collections.Generic.IEnumerable<Struktura> GetListFromExcel()
        {
            try
            {
                ExcelData excel = new ExcelData(Params.Plik);
                var data = excel.GetExcelWorkSheet();
                System.Collections.Generic.List<Struktura> strukturaList = new System.Collections.Generic.List<Struktura>();

                // Columns are read by position: 0 is the employee code, 1 the feature name, 2 the
                // date and 3 the value.
                foreach (DataRow row in data.Rows)
                {
                    // Each DataRow becomes one item; a date that fails to parse ends the whole
                    // read.
                    var item = new Struktura
                    {
                        KodPracownika = row[0].ToString(),
                        NazwaCechy = row[1].ToString(),
                        Data = Date.Parse(row[2].ToString()),
                        Wartosc = row[3].ToString(),
                    };
                    strukturaList.Add(item);
                }

                return strukturaList;
            }
            catch (Exception e)
            {
                // The new exception carries only the inner message, and it leaves Import before
                // any row is written.
                throw new Exception("Bład podczas wczytywania danych z pliku excela: " + e.Message);
            }
        }
    }
}
