/*
 * Reports when a payroll list was approved and then verified, and adds a verification entry to it.
 * Each getter builds a fresh ListaPlacVerification from Lista and reads its Items in order. The
 * approval is the last entry with Verification false, counted only if Accepted. The verification
 * is the last entry of any kind, counted only if it is later than that approval. Verify appends an
 * accepted verification entry and saves it. IsVisibleVerify shows the action only for lists that
 * have their Zatwierdzona flag set and are not yet verified.
 */
using Soneta.Business;
using Soneta.Place;
using dorbenor.tools.Tools;
using System;
using System.Linq;

[assembly: Worker(typeof(dorbenor.tools.Workers.WeryfikacjaListaPlacWorker), typeof(ListaPlac))]
namespace dorbenor.tools.Workers
{
    public class WeryfikacjaListaPlacWorker
    {

        #region Funkcje
        [Context]
        public ListaPlac Lista { get; set; }
        /// <summary>
        /// DateTime.MinValue means "not approved"; the other getters depend on this value.
        /// </summary>
        public DateTime Zatwierdzona
        {
            get
            {
                var verification = new ListaPlacVerification(Lista);
                if (verification.Items.Count == 0) return DateTime.MinValue;

                // Only the latest non-verification entry counts, so an accepted entry followed by
                // a rejected one yields MinValue.
                var item = verification.Items.LastOrDefault(s => s.Verification == false);
                if (item == null) return DateTime.MinValue;

                return item.Accepted ? item.Time : DateTime.MinValue;
            }
        }

        public string ZatwierdzonaPrzez
        {
            get
            {
                var verification = new ListaPlacVerification(Lista);
                if (verification.Items.Count == 0) return string.Empty;

                var item = verification.Items.LastOrDefault(s => s.Verification == false);
                if (item == null) return string.Empty;

                return item.Accepted ? item.Operator : string.Empty;
            }
        }

        public DateTime Zweryfikowana
        {
            get
            {
                var verification = new ListaPlacVerification(Lista);
                // Zatwierdzona builds its own ListaPlacVerification on each read.
                if (Zatwierdzona == DateTime.MinValue) return DateTime.MinValue;
                if (verification.Items.Count == 0) return DateTime.MinValue;

                // The last entry need not be a verification entry; only its time is compared. With
                // approval at 10:00 and a last entry at 11:00 the result is 11:00. If the approval
                // is itself the last entry, the times are equal and MinValue is returned.
                return (verification.Items.Last().Time > Zatwierdzona) ? verification.Items.Last().Time : DateTime.MinValue;

            }
        }

        public string ZweryfikowanaPrzez
        {
            get
            {
                var verification = new ListaPlacVerification(Lista);
                if (Zatwierdzona == DateTime.MinValue) return string.Empty;
                if (verification.Items.Count == 0) return string.Empty;

                return (verification.Items.Last().Time > Zatwierdzona) ? verification.Items.Last().Operator : string.Empty;

            }
        }

        [Action("Zweryfikuj", Mode = ActionMode.Progress, Target = ActionTarget.ToolbarWithText, Icon = ActionIcon.SHIELDEXCLAMATION)]
        public void Verify()
        {

            // The new entry is saved within the transaction returned by Logout(true) and committed
            // by CommitUI.
            using (var t = Lista.Session.Logout(true))
            {
                var verification = new ListaPlacVerification(Lista);
                verification.Items.Add(new ListaPlacVerification.Item() { Accepted = true, Verification = true, Operator = Lista.Session.Login.UserName, Time = DateTime.Now });
                verification.Save();
                t.CommitUI();
            }


        }
        #endregion


        public static bool IsVisibleVerify([Context] Context ctx)
        {
            bool Check(ListaPlac w)
            {
                var verification = new ListaPlacVerification(w);
                if (!w.Zatwierdzona) return false;

                // Shown when there are no entries, or when the last one is not an accepted
                // verification, so a list verified after its last entry hides the action.
                return verification.Items.Count == 0 || (verification.Items.Last().Accepted == false || verification.Items.Last().Verification == false);
            }

            // Selected navigator rows are checked first, and one qualifying row is enough;
            // otherwise a single ListaPlac from the context decides.
            var ctxrows = ctx[typeof(INavigatorContext), false] as INavigatorContext;
            if (ctxrows != null)
            {
                var items = (object[])ctxrows.SelectedRows;

                foreach (ListaPlac r in items.OfType<ListaPlac>())
                {
                    if (Check(r))
                        return true;
                }
            }

            var oneRowLista = ctx[typeof(ListaPlac), false] as ListaPlac;
            if (oneRowLista != null)
                return Check(oneRowLista);

            return false;
        }
    }
}
