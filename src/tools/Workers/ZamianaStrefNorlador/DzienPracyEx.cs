/*
 * Pairs a calendar day with a day category and its date. The category uses the Soneta.Kalend
 * DayOfWeek enum, which has a holiday value, not System.DayOfWeek. Both values are fixed in the
 * constructor from DzienPracy.Data. Later changes to the DzienPracy property do not update them.
 * Two instances are equal when both category and date match.
 */
using Soneta.Kalend;
using Soneta.Types;
using System;

namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    public class DzienPracyEx : IEquatable<DzienPracyEx>
    {
        public DzienPracy DzienPracy { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public Date Dzien { get; set; }
        public DzienPracyEx(DzienPracy dzienPracy)
        {
            DzienPracy = dzienPracy;
            Dzien = DzienPracy.Data;
            DayOfWeek = MapDayOfWeek();
        }

        /// <summary>
        /// A null argument, or a non-DzienPracyEx passed through the object overload, is never
        /// equal.
        /// </summary>
        public bool Equals(DzienPracyEx other)
        {
            if (other != null)
                return DayOfWeek.Equals(other.DayOfWeek) && Dzien.Equals(other.Dzien);
            return false;
        }

        /// <summary>
        /// Maps the system weekday to the Polish enum. Holidays falling Monday to Friday become
        /// Święto, while weekend holidays keep Sobota or Niedziela. For example, a holiday on a
        /// Wednesday gives Święto and one on a Sunday gives Niedziela.
        /// </summary>
        public DayOfWeek MapDayOfWeek()
        {
            var resultDay = DayOfWeek.Poniedziałek;
            switch (DzienPracy.Data.DayOfWeek)
            {
                case System.DayOfWeek.Sunday: resultDay = DayOfWeek.Niedziela; break;
                case System.DayOfWeek.Monday: resultDay = DayOfWeek.Poniedziałek; break;
                case System.DayOfWeek.Tuesday: resultDay = DayOfWeek.Wtorek; break;
                case System.DayOfWeek.Wednesday: resultDay = DayOfWeek.Środa; break;
                case System.DayOfWeek.Thursday: resultDay = DayOfWeek.Czwartek; break;
                case System.DayOfWeek.Friday: resultDay = DayOfWeek.Piątek; break;
                case System.DayOfWeek.Saturday: resultDay = DayOfWeek.Sobota; break;
            }
            if (resultDay == DayOfWeek.Poniedziałek || resultDay == DayOfWeek.Wtorek || resultDay == DayOfWeek.Środa || resultDay == DayOfWeek.Czwartek || resultDay == DayOfWeek.Piątek)
            {
                if(Date.IsHoliday(DzienPracy.Data))
                    resultDay = DayOfWeek.Święto;
            }
            return resultDay;
        }

        public override bool Equals(object obj) => Equals(obj as DzienPracyEx);
    }
}
