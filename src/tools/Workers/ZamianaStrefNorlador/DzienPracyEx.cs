using Soneta.Kalend;
using static Soneta.Kalend.KalendModule;
using Soneta.Types;
using System;

namespace dorbenor.tools.Workers.ZamianaStrefNorlador
{
    /// <summary>
    /// Wraps a work day with its Polish day-of-week category, where holidays falling Monday to
    /// Friday become Święto.
    /// </summary>
    public class DzienPracyEx : IEquatable<DzienPracyEx>
    {
        public DzienPracy DzienPracy { get; set; }
        public DayOfWeek DayOfWeek { get; set; }
        public Date Dzien { get; set; }
        public DzienPracyEx(DzienPracy dzienPracy)
        {
            DzienPracy = dzienPracy;
            Dzien = ((DzienPracyRow)DzienPracy).Data;
            DayOfWeek = MapDayOfWeek();
        }

        /// <summary>
        /// Two wrappers are equal when both date and category match.
        /// </summary>
        public bool Equals(DzienPracyEx other)
        {
            if (other != null)
                return DayOfWeek.Equals(other.DayOfWeek) && Dzien.Equals(other.Dzien);
            return false;
        }

        public DayOfWeek MapDayOfWeek()
        {
            // Defaults to Monday; every System.DayOfWeek value is mapped below.
            var a = DayOfWeek.Poniedziałek;
            switch (((DzienPracyRow)DzienPracy).Data.DayOfWeek)
            {
                case System.DayOfWeek.Sunday: a = DayOfWeek.Niedziela; break;
                case System.DayOfWeek.Monday: a = DayOfWeek.Poniedziałek; break;
                case System.DayOfWeek.Tuesday: a = DayOfWeek.Wtorek; break;
                case System.DayOfWeek.Wednesday: a = DayOfWeek.Środa; break;
                case System.DayOfWeek.Thursday: a = DayOfWeek.Czwartek; break;
                case System.DayOfWeek.Friday: a = DayOfWeek.Piątek; break;
                case System.DayOfWeek.Saturday: a = DayOfWeek.Sobota; break;
            }
            // Only weekdays are reclassified; a holiday on Saturday or Sunday keeps its weekend
            // category.
            if (a == DayOfWeek.Poniedziałek || a == DayOfWeek.Wtorek || a == DayOfWeek.Środa || a == DayOfWeek.Czwartek || a == DayOfWeek.Piątek)
            {
                if(Date.IsHoliday(((DzienPracyRow)DzienPracy).Data))
                    a = DayOfWeek.Święto;
            }
            return a;
        }

        public override bool Equals(object obj) => Equals(obj as DzienPracyEx);
    }
}
