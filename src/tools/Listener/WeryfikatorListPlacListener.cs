/*
 * Login listener, registered through the Worker assembly attribute, that keeps a history of
 * entries on ListaPlac documents and makes sure the feature holding it exists. AfterLogin hooks
 * the added and deleted events of DokEwidencji rows once per process. ValueAdded and ValueDeleted
 * then append an entry to the list's history through ListaPlacVerification and save it. Outside
 * 365, AfterLogin also checks that the ListaPlac table has the feature definition named
 * VerificationFeatureName. If it is missing and the user agrees, AfterLogin creates it as a string
 * feature.
 */
using dorbenor.tools.Tools;
using System;

using Soneta.Business;
using Soneta.Business.App;
using Soneta.Types;
using Soneta.Kadry;
using Soneta.Core;
using Soneta.Place;
using System.Reflection;
using Soneta.Business.Db;
using Microsoft.Extensions.DependencyInjection;
[assembly: Worker(typeof(dorbenor.tools.Listener.WeryfikatorListPlacListener))]

namespace dorbenor.tools.Listener
{
    public class WeryfikatorListPlacListener : ILoginListener
    {
        /// <summary>
        /// Static, so the flag is shared by all logins in the process.
        /// </summary>
        private static bool handlersAdded;

        public void BeforeLogin(Session session) { }

        public void AfterLogin(Login login)
        {
            // Handlers are registered once per process, at the first login, before the Is365
            // check, so history is recorded in both environments and each entry only once.
            if (!handlersAdded)
            {
                handlersAdded = true;
                CoreModule.DokEwidencjiSchema.AddOnDeleted((CoreModule.DokEwidencjiRow row) => ValueDeleted(row));
                CoreModule.DokEwidencjiSchema.AddOnAdded((CoreModule.DokEwidencjiRow row) => ValueAdded(row));
            }
            if (BusApplication.Instance.Is365) return;
            using (Session session = login.CreateSession(false, true))
            {
                FeatureDefinition def = BusinessModule.GetInstance(session).FeatureDefs.ByName[session.Tables[typeof(ListaPlac)].TableName, ListaPlacVerification.VerificationFeatureName];
                // If the definition already exists there is nothing to do; otherwise the user is
                // asked.
                if (def != null) return;
                if (session.GetRequiredService<IMessageBoxService>().Show($"Nie znaleziono wymaganej cechy '{ListaPlacVerification.VerificationFeatureName}' dla dodatku '{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}'. Dodać?",
                     System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, _MessageBoxButtons.YesNo, _MessageBoxIcon.Question) == _DialogResult.Yes)
                {
                    // The row is added inside the transaction opened by Logout(true), which is
                    // committed before the session is saved. Answering No leaves the table without
                    // the feature.
                    using (var tr = session.Logout(true))
                    {
                        FeatureDefinition def2 = session.AddRow(new FeatureDefinition(session.Tables[typeof(ListaPlac)].TableName));
                        def2.Name = ListaPlacVerification.VerificationFeatureName;
                        def2.TypeNumber = FeatureTypeNumber.String;
                        tr.Commit();
                    }
                    session.Save();
                }
            }
        }

        public void BeforeUnlogin(Login login) { }

        private void ValueAdded(CoreModule.DokEwidencjiRow row)
        {
            // When a record row is added, only a ListaPlac that is Zatwierdzona gets an entry,
            // with Accepted true.
            if (!(row.Dokument is ListaPlac lista)) return;
            if (!lista.Zatwierdzona) return;
            using (var trValue = row.Session.Logout(true))
            {
                // The constructor loads the existing history, so the new item is appended after
                // it, and Save writes the whole history back to the feature.
                ListaPlacVerification value = new ListaPlacVerification(lista);
                value.Items.Add(new ListaPlacVerification.Item
                {
                    Accepted = true,
                    Verification = false,
                    Operator = row.Session.Login.UserName,
                    Time = DateTime.Now
                });
                value.Save();
                trValue.CommitUI();
            }
        }

        private void ValueDeleted(CoreModule.DokEwidencjiRow row)
        {
            if (!(row.Dokument is ListaPlac lista)) return;
            // When a record row is deleted, only a list still in Bufor gets an entry, with
            // Accepted false.
            if (!lista.Bufor) return;
            using (var trValue = row.Session.Logout(true))
            {
                ListaPlacVerification value = new ListaPlacVerification(lista);
                value.Items.Add(new ListaPlacVerification.Item
                {
                    Accepted = false,
                    Verification = false,
                    Operator = row.Session.Login.UserName,
                    Time = DateTime.Now
                });
                value.Save();
                trValue.CommitUI();
            }
        }
    }
}
