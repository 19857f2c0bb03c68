/*
 * Extension methods on IParseHelper that turn text into employees, day definitions, times and
 * booleans, throwing an exception when a lookup or parse fails.
 */
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Tools;
using System;
using Soneta.Types;
using Soneta.Place;
using Soneta.Core;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using Microsoft.Extensions.DependencyInjection;
namespace dorbenor.tools.Tools
{
    public static class ParseHelper
    {
        public static Pracownik ParsePracownik(this IParseHelper iparseHelper, string kod)
        {
            return KadryModule.GetInstance(iparseHelper.Session).Pracownicy.WgKodu[kod]
                ?? throw new Exception("Nie istnieje pracownik o kodzie " + kod);
        }

        public static DefinicjaDnia ParseDefinicja(this IParseHelper iparseHelper, string nazwa)
        {
            return KalendModule.GetInstance(iparseHelper.Session).DefinicjeDni.WgNazwy[nazwa]
                ?? throw new Exception("Nie istnieje definicja dnia o nazwie" + nazwa);
        }

        public static Time ParseTime(this IParseHelper iparseHelper, string time)
        {
            // Blank text gives Time.Empty. Otherwise DateTime.TryParse reads it with the current
            // culture and keeps only the hour and minute, so "14:35:50" gives 14:35.
            if (string.IsNullOrWhiteSpace(time)) return Time.Empty;
            if (!DateTime.TryParse(time, out DateTime result)) throw new Exception($"Nie mozna sparsowac {time} na date");
            return new Time(result.Hour, result.Minute);
        }

        public static bool ParseBool(this IParseHelper iparseHelper, string input)
        {
            // Null or empty input gives false. "true" becomes "True" and parses to true, and any
            // other word throws FormatException.
            if (string.IsNullOrEmpty(input)) return false;
            string parsed = input[0].ToString().ToUpper() + input.Substring(1);
            return bool.Parse(parsed);
        }
    }
}
