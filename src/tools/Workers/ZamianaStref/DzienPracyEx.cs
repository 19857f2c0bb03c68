/*
 * Wraps a work day with its date and a day kind from the local DayOfWeek enum, both set once in
 * the constructor. Weekdays that fall on a holiday become Święto, while Saturday and Sunday keep
 * their own kinds. Equality compares the kind and the date, not the wrapped row.
 */
using System;

using Soneta.Business;
using Soneta.Kalend;
using Soneta.Types;

namespace dorbenor.tools.Workers.ZamianaStref
{
    public class DzienPracyEx : IEquatable<DzienPracyEx>
    {
        public DzienPracy DzienPracy { get; set; }
        /// <summary>
        /// The property uses the local enum, not System.DayOfWeek.
        /// </summary>
        public DayOfWeek DayOfWeek { get; set; }
        public Soneta.Types.Date Dzien { get; set; }
                                       
        public DzienPracyEx(DzienPracy dzienPracy)
        {
            DzienPracy = dzienPracy;
            Dzien = DzienPracy.Data;
            // The kind is computed once, so later changes to the wrapped day's date are not
            // reflected.
            DayOfWeek = MapDayOfWeek();
        }

        public bool Equals(DzienPracyEx other)
        {
            // A null argument gives false.
            return (other != null)
                ? (this.DayOfWeek.Equals(other.DayOfWeek) && Dzien.Equals(other.Dzien)) : false;
        }

        public DayOfWeek MapDayOfWeek()
        {
            DayOfWeek resultDay;
            switch (DzienPracy.Data.DayOfWeek)
            {
                case System.DayOfWeek.Sunday: resultDay = DayOfWeek.Niedziela; break;
                case System.DayOfWeek.Monday: resultDay = DayOfWeek.Poniedziałek; break;
                case System.DayOfWeek.Tuesday: resultDay = DayOfWeek.Wtorek; break;
                case System.DayOfWeek.Wednesday: resultDay = DayOfWeek.Środa; break;
                case System.DayOfWeek.Thursday: resultDay = DayOfWeek.Czwartek; break;
                case System.DayOfWeek.Friday: resultDay = DayOfWeek.Piątek; break;
                case System.DayOfWeek.Saturday: resultDay = DayOfWeek.Sobota; break;
                // The default case cannot be reached for valid System.DayOfWeek values.
                default: resultDay = DayOfWeek.Poniedziałek; break;
            };
            // Only working weekdays are checked with Date.IsHoliday, so a holiday falling on a
            // weekend stays Sobota or Niedziela.
            if (resultDay == DayOfWeek.Poniedziałek
                || resultDay == DayOfWeek.Wtorek
                || resultDay == DayOfWeek.Środa
                || resultDay == DayOfWeek.Czwartek
                || resultDay == DayOfWeek.Piątek)
                if (Date.IsHoliday(DzienPracy.Data))
                    resultDay = DayOfWeek.Święto;
            return resultDay;
        }
    }
}
