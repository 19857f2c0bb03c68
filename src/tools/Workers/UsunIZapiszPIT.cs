/*
 * Exports the attachments of PIT11 or IMIR declarations for a chosen period to files in a folder,
 * then deletes those attachments from the database. It runs only after the entered password
 * matches the expected value. Matching declarations are collected once, split into batches of 100,
 * and each batch is reloaded, processed, committed and saved in its own nested session. An
 * attachment is deleted only when the user has full access to it; otherwise it is written to disk
 * but left in place and logged.
 */
using dorbenor.tools.UI.Params;
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Deklaracje;
using Soneta.Core;
using Soneta.Kadry;
using System.Diagnostics;

[assembly: Worker(typeof(dorbenor.tools.Workers.UsunIZapiszPIT), typeof(Deklaracja))]
namespace dorbenor.tools.Workers
{
    public class UsunIZapiszPIT
    {
        [Context]
        public Session Session { get; set; }

        [Context]
        public UsunIZapiszPITParams @params { get; set; }

        [Action("DorbeNor Tools\\Zapisz i usun zalaczniki pit i imir",
        Mode = ActionMode.SingleSession | ActionMode.ConfirmSave)]
        public void Usun()
        {
            // Any other entry stops the action before any declaration is read.
            if (@params.Haslo != "HASLO_PLACEHOLDER")
            {
                throw new Exception("NIE PRAWIDLOWE HASLO");
            }

            var dm = DeklaracjeModule.GetInstance(Session);
            var coreModule = CoreModule.GetInstance(Session);
            // The enum choice maps to a document definition symbol: PIT11 for PIT11, IMIR for
            // every other value.
            var def = (@params.TypDeklaracjiDoUsuniecia == UI.Enums.TypDeklaracjiDoUsuniecia.PIT11) ? coreModule.DefDokumentow.WgSymbolu["PIT11"] : coreModule.DefDokumentow.WgSymbolu["IMIR"];
            RowCondition condition = RowCondition.Contains("Okres", @params.Date);
            // Only declarations whose Okres contains the chosen date and which carry attachments
            // are taken; the list is materialized before any nested session is opened.
            var list = dm.Deklaracje.WgDefinicja[def][condition].Where(x => x.IsAttachment).ToList();
            // Batching bounds how much is held and saved in one session.
            foreach (List<Deklaracja> group in SplitList(list))
            {
                using (var nested = Session.Login.CreateSession(false, false))
                {
                    using (var t = nested.Logout(true))
                    {
                        foreach (var d in group)
                        {
                            // Reloaded in the nested session so its attachments can be deleted
                            // there.
                            Deklaracja d1 = (Deklaracja)nested[d];
                            if (d1.IsAttachment)
                            {
                                foreach (Attachment zal in d1.Attachments)
                                {
                                    using var stream = zal.DataStream.GetStream();
                                    var pracownik = (Pracownik)d.Podmiot;
                                    // Correcting declarations get a "KOREKTA " prefix, so a
                                    // correction's file does not take the same name as the
                                    // original's.
                                    var nazwaZal = d.DeklaracjaKorygowana != null ? "KOREKTA " + zal.Name : zal.Name;
                                    // The name is the employee's text with "/" replaced by "_",
                                    // then " - " and the attachment name; File.Create overwrites a
                                    // file that already exists under that name.
                                    using var plik = File.Create(Path.Combine(@params.Sciezka, pracownik.ToString().Replace("/", "_") + " - " + nazwaZal));
                                    stream.CopyTo(plik);
                                    plik.Flush();

                                    var zalacznik = BusinessModule.GetInstance(nested).Attachments[zal.ID];
                                    // The attachment is fetched again by ID through the nested
                                    // session before its access right is checked.
                                    if (zalacznik.AccessRight == AccessRights.FullAccess)
                                    {
                                        zalacznik.Delete();
                                    }
                                    else
                                    {
                                        Trace.WriteLine($"Nie usuniety zalacznik dla {pracownik}", "LOG ZAPISZ I USUN");
                                    }
                                }
                            }
                        }
                        t.Commit();
                    }
                    nested.Save();
                }
            }
        }

        /// <summary>
        /// Yields consecutive slices of at most nSize items; for 250 items and the default 100 it
        /// returns 100, 100 and 50, and for an empty list nothing.
        /// </summary>
        private IEnumerable<List<T>> SplitList<T>(List<T> listIn, int nSize = 100)
        {
            for (int i = 0; i < listIn.Count; i += nSize)
            {
                yield return listIn.GetRange(i, Math.Min(nSize, listIn.Count - i));
            }
        }

    }
}
