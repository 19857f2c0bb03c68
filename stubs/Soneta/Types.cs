// Stand-in for the host's API (Soneta.Types), written for this add-on's tests and example; not the product.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>
    /// A day, without a time part.
    /// </summary>
    public readonly struct Date : IComparable, IComparable<Date>, IEquatable<Date>
    {
        private readonly DateTime value;

        public Date(int year, int month, int day) => value = new DateTime(year, month, day);
        private Date(DateTime dateTime) => value = dateTime.Date;

        public static Date Today => DateTime.Today;
        public static readonly Date MinValue = DateTime.MinValue;
        public static readonly Date MaxValue = DateTime.MaxValue;

        public int Year => value.Year;
        public int Month => value.Month;
        public int Day => value.Day;
        public DayOfWeek DayOfWeek => value.DayOfWeek;

        public Date AddDays(int days) => value.AddDays(days);

        /// <summary>
        /// Accepts yyyy-MM-dd and the current culture's forms; a time part is dropped.
        /// </summary>
        public static Date Parse(string text)
        {
            if (DateTime.TryParseExact(text?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var iso))
                return iso;
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Polish public holidays, Easter-based ones included.
        /// </summary>
        public static bool IsHoliday(Date date)
        {
            var (m, d) = (date.Month, date.Day);
            if ((m, d) is (1, 1) or (1, 6) or (5, 1) or (5, 3) or (8, 15) or (11, 1) or (11, 11) or (12, 25) or (12, 26))
                return true;
            if ((m, d) == (12, 24) && date.Year >= 2025)
                return true;
            var easter = Easter(date.Year);
            return date == easter || date == easter.AddDays(1) || date == easter.AddDays(49) || date == easter.AddDays(60);
        }

        private static Date Easter(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4, f = (b + 8) / 25, g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30, i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451, month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new Date(year, month, day);
        }

        public static implicit operator Date(DateTime dateTime) => new(dateTime);
        public static implicit operator DateTime(Date date) => date.value;

        public static bool operator ==(Date a, Date b) => a.value == b.value;
        public static bool operator !=(Date a, Date b) => a.value != b.value;
        public static bool operator <(Date a, Date b) => a.value < b.value;
        public static bool operator >(Date a, Date b) => a.value > b.value;
        public static bool operator <=(Date a, Date b) => a.value <= b.value;
        public static bool operator >=(Date a, Date b) => a.value >= b.value;

        public int CompareTo(Date other) => value.CompareTo(other.value);
        public int CompareTo(object obj) => obj is Date d ? CompareTo(d) : 1;
        public bool Equals(Date other) => value == other.value;
        public override bool Equals(object obj) => obj is Date d && Equals(d);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        public string ToString(string format) => value.ToString(format, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A time of day or a length of time, in minutes. Empty is no value (IsEmptyOrZero, printed blank) and compares as a zero length.
    /// </summary>
    public readonly struct Time : IComparable, IComparable<Time>, IEquatable<Time>
    {
        private readonly int minutes;
        private readonly bool empty;

        public Time(int hours, int minutes) : this(hours * 60 + minutes, false) { }
        private Time(int minutes, bool empty) => (this.minutes, this.empty) = (minutes, empty);

        public static readonly Time Zero = new(0, false);
        public static readonly Time Empty = new(0, true);

        public bool IsEmptyOrZero() => empty || minutes == 0;
        public static bool IsEmptyOrZero(Time time) => time.IsEmptyOrZero();

        public static Time operator +(Time a, Time b) => new(a.minutes + b.minutes, false);
        public static Time operator -(Time a, Time b) => new(a.minutes - b.minutes, false);
        public static Time operator /(Time a, int divisor) => new(a.minutes / divisor, false);
        public static Time operator *(Time a, Fraction fraction) => new((int)(a.minutes * (long)fraction.Num / fraction.Den), false);

        public static bool operator ==(Time a, Time b) => a.CompareTo(b) == 0;
        public static bool operator !=(Time a, Time b) => a.CompareTo(b) != 0;
        public static bool operator <(Time a, Time b) => a.CompareTo(b) < 0;
        public static bool operator >(Time a, Time b) => a.CompareTo(b) > 0;
        public static bool operator <=(Time a, Time b) => a.CompareTo(b) <= 0;
        public static bool operator >=(Time a, Time b) => a.CompareTo(b) >= 0;

        public int CompareTo(Time other) => minutes.CompareTo(other.minutes);
        public int CompareTo(object obj) => obj is Time t ? CompareTo(t) : 1;
        public bool Equals(Time other) => CompareTo(other) == 0;
        public override bool Equals(object obj) => obj is Time t && Equals(t);
        public override int GetHashCode() => minutes;
        public override string ToString() => empty ? "" : $"{(minutes < 0 ? "-" : "")}{Math.Abs(minutes) / 60}:{Math.Abs(minutes) % 60:D2}";
    }

    /// <summary>
    /// A period of days, both ends included.
    /// </summary>
    public readonly struct FromTo : IEnumerable<Date>, IComparable, IComparable<FromTo>
    {
        public FromTo(Date from, Date to) => (From, To) = (from, to);

        public Date From { get; }
        public Date To { get; }

        public bool Contains(Date date) => From <= date && date <= To;
        public bool IsIntersected(FromTo other) => From <= other.To && other.From <= To;

        public IEnumerator<Date> GetEnumerator()
        {
            for (var d = From; d <= To && d != Date.MaxValue; d = d.AddDays(1))
                yield return d;
            if (To == Date.MaxValue)
                yield return To;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public int CompareTo(FromTo other) => From != other.From ? From.CompareTo(other.From) : To.CompareTo(other.To);
        public int CompareTo(object obj) => obj is FromTo f ? CompareTo(f) : 1;
        public override string ToString() => $"{From}..{To}";
    }

    public readonly struct YearMonth
    {
        public YearMonth(int year, int month) => (Year, Month) = (year, month);
        public int Year { get; }
        public int Month { get; }
        public override string ToString() => $"{Year}-{Month:D2}";
    }

    public readonly struct Currency
    {
        public Currency(decimal value, string symbol = "PLN") => (Value, Symbol) = (value, symbol);
        public decimal Value { get; }
        public string Symbol { get; }
        public override string ToString() => $"{Value.ToString("0.00", CultureInfo.InvariantCulture)} {Symbol}";
    }

    public readonly struct Fraction
    {
        public Fraction(int num, int den) => (Num, Den) = (num, den == 0 ? 1 : den);
        public int Num { get; }
        public int Den { get; }
        public override string ToString() => $"{Num}/{Den}";
    }

    public readonly struct Percent
    {
        public Percent(decimal value) => Value = value;
        public decimal Value { get; }
        public override string ToString() => (Value * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%";
    }
}
