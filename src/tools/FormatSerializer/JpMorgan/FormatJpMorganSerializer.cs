using System.Globalization;
using Soneta.Kadry;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Types;

namespace dorbenor.tools.FormatSerializer.JpMorgan;

/// <summary>
/// Writes a comma-separated payroll file with an FH header row, one TR row per transfer, and an FT
/// trailer row.
/// </summary>
public class FormatJpMorganSerializer : FormatEksportuPrzelewówSerializer
{
    public override Type ParametersType => typeof(ParametryJpMorgan);

    protected override void Serialize(TextWriter stream, ParametryEksportuPrzelewów stdp, object? value)
    {
        if (value is InformacjaOPrzelewach.Nagłówek h)
        {
            // Uses the first transfer only to read the client identifier feature; an empty batch
            // gives null and throws.
            WriteHeader(stream, h, h.Przelewy.FirstOrDefault());
            return;
        }

        if (value is PrzelewBase przelew)
        {
            WriteTransaction(stream, przelew, stdp);
            return;
        }

        if (value is InformacjaOPrzelewach.Stopka stopka)
        {
            WriteTrailer(stream, stopka);
        }
    }

    private void WriteHeader(TextWriter stream, InformacjaOPrzelewach.Nagłówek naglowek,
        Soneta.Kasa.PrzelewBase? p)
    {
        stream.Write("FH,");
        // Column B: identyfikator odbiorcy (odbiorca nadawcy które zlecił system bankowy) - wartość stała dla wszystkich banków.
        stream.Write(p.EwidencjaSP.Features.GetString("ClientIdentifierGDFF") + ",");
        // Column C: data biezącego dnia
        stream.Write(naglowek.DataSystemowa.ToString("yyyyMMdd") + ",");
        // Column D: aktualny czas systemu
        stream.Write(DateTime.Now.ToLongTimeString().Replace(":", "") + ",");
        // Column E: wartość stała - kod transakcji, 01100 - płace.
        stream.Write("01100");
        // Column F: wartość stała - długość rekordu w nagłówku - nie uzupełniamy
    }

// Wypisanie operacji przelewów
    private void WriteTransaction(TextWriter stream, PrzelewBase p, ParametryEksportuPrzelewów stdp)
    {
        // Every transfer must go to a Pracownik; any other subject throws InvalidCastException.
        var employee = (Pracownik)p.Podmiot;
        // Employee data is read as of the payment date.
        var ph = employee[p.Data];
        // Only the last 8 characters of this number are used, in column N; a number shorter than 8
        // characters throws.
        var nrEwidencji = stdp.ZRachunku.Rachunek.Numer.Pełny.Replace(" ", "");

        stream.Write(Environment.NewLine);
        // Column A: „TR” – typ rekordu płatności
        stream.Write("TR,");
        // Column B: "Employee.Payroll/BankAccountID"  Identyfikator pracownika - brak miejsca w kontrakcie na nazwisko
        stream.Write(p.Podmiot.Kod + ",");
        // Column C: data płatności
        stream.Write(p.Data.ToString("yyyyMMdd") + ",");
        // Column D: Country Code
        stream.Write("PL,");
        // Column E: kod transakcji
        stream.Write(",");
        // Column F: numer ewidencyjny pracodawcy w systemie ZUS
        stream.Write(",");
        // Column G: Numer rachunku odbiorcy
        stream.Write(p.RachunekOdbiorcy.Pełny.Replace(" ", "") + ",");
        // Column H: Referencja transakcji
        stream.Write(",");
        // Column I: Wartość transakcji
        stream.Write(p.Kwota.Value.ToString(CultureInfo.InvariantCulture) + ",");
        // Colum J: symbol
        stream.Write(p.Kwota.Symbol + ",");
        // Column K: Code określający uregulowanie płatności
        stream.Write("GIR,");
        // Column L: Domyślny kod wystawiany przez bank
        stream.Write("01,");
        // Column M: Płatność
        stream.Write("PRL,");
        // Column N: Nrachunku pacodawcy w Bank,u
        stream.Write(nrEwidencji.Substring(nrEwidencji.Length - 8) + ",");
        // Column O: identyfikator rozliczeniowy banku
        stream.Write(",");
        // Column P: numer NIP pracownika
        stream.Write(",");
        // Column Q: Nazwa beneficjenta
        stream.Write(LeftAndClear(employee.ImięNazwisko, 35) + ",");
        // Column R: Pierwszy wiersz adresu beneficjenta
        stream.Write(",");
        // Column S: Drugi wiersz adresu beneficjenta
        stream.Write(",");
        // Column T: Trzeci wiersz adresu beneficjenta - nie uzupełniamy
        stream.Write(",");
        // Column U: Czwarty wiersz adresu beneficjenta
        stream.Write(",");
        // Column v: Pierwszy wiersz adresu beneficjenta (może być adres zamieszkania lub adres zameldowania)
        var adres = !ph.AdresZamieszkania.IsReadOnly() ? ph.AdresZamieszkania : ph.AdresZameldowania;

        stream.Write(LeftAndClear(adres.Linia1, 35) +
                     ",");
        // Column W: Drugi wiersz adresu beneficjenta
        stream.Write(LeftAndClear(adres.Linia2, 35) + ",");
        // Column X: Trzeci wiersz adresu beneficjenta
        stream.Write(LeftAndClear(adres.Miejscowosc, 35) + ",");
        // Column Y: Czwarty wiersz adresu beneficjenta
        stream.Write(",");
        // Column Z: Adres e-mai
        stream.Write(",");
        // Column AA: Platnosc rozbita na 4 pole
        stream.Write(LeftAndClear(p.Tytulem1, 35) + ",");
        // Column AB: „AccountNo”  – numer rachunku pracodawcy - nie jest wymagane przez bank
        stream.Write(",");
        // Column AC: „BIC” - numer pracodawcy w ZUS
        stream.Write(",");
        // Column AD: Kod walut
        stream.Write(",");
        // Column AE: Kod kraju odbiorcy
        stream.Write(",");
        // Column AF: Nr ewidencyjny w ZUS
        stream.Write(",");
        // Column AG: Nr ewidencyjny w US
        stream.Write(",");
        // Column AH: Numer NIP
        stream.Write(",");
        // Column AI: Nazwa pracodawcy  200
        stream.Write(",");
        // Column AJ: Adres pracodawcy wiersz 1 - 200
        stream.Write(",");
        // Column AK: Adres pracodawcy wiersz  - 200
        stream.Write(",");
        // Column AL: Adres pracodawcy wiersz  - 200
        stream.Write(",");
        // Column AM: Adres pracodawcy wiersz 4  - 200
        stream.Write(",");
        // Column AN: Adres pracodawcy wiersz adresu e-mail  - 200
        stream.Write(",");
        // Column AO: Rachunek pracownika wiersz A  - 200
        stream.Write(",");
        // Column AP: Rachunek pracownika wiersz B  - 200
        stream.Write(",");
        // Column AQ: Rachunek pracownika wiersz C - 200
        stream.Write(",");
        // Column AR: Rachunek pracownika wiersz D   - 200
        stream.Write(",");
        // Column AS: Rachunek pracownika wiersz E  - 200
        stream.Write(",");
        // Column AT: Adres pracownika rachunku wiersz adresu e-mail  - 200
        stream.Write(",");
        // Column AU: Numer NIP pracownika
        stream.Write(",");
        // Column AV: Nazwisko
        stream.Write(",");
        // Column AW: Imie
        stream.Write(",");
        // Column AX: Datę urodzenia Pracownika
        stream.Write(",");
        // Column AY: Płeć pracownika
        stream.Write(",");
        // Column AZ: Płeć pracownika
        stream.Write(",");
        // Column BA: Płeć pracownika
        stream.Write(",");
    }

    private void WriteTrailer(TextWriter stream, InformacjaOPrzelewach.Stopka stopka)
    {
        stream.Write(Environment.NewLine);
        // Column A: „FT” – typ rekordu
        stream.Write("FT,");
        // Column B: liczba wysłanych płatności
        stream.Write($"{stopka.IlośćPrzelewów},");
        // Column C: ilość wysłanych rekordów
        stream.Write($"{stopka.Przelewy.Count() +2},");
        // Column D: Kwota wszystkich płatności
        stream.Write(stopka.WartośćPrzelewów.Value.ToString(CultureInfo.InvariantCulture) ?? "");
    }

    private static string LeftAndClear(string value, int max) => RemovePolishCharacters(value[..Math.Min(value.Length, max)]);

    private static string RemovePolishCharacters(string input)
    {
        // Mapping of Polish characters to their equivalents
        Tuple<char, char>[] replacements =
        {
            Tuple.Create('ą', 'a'), Tuple.Create('ę', 'e'), Tuple.Create('ć', 'c'), Tuple.Create('ł', 'l'),
            Tuple.Create('ń', 'n'), Tuple.Create('ó', 'o'), Tuple.Create('ś', 's'), Tuple.Create('ż', 'z'),
            Tuple.Create('ź', 'z'), Tuple.Create('Ą', 'A'), Tuple.Create('Ę', 'E'), Tuple.Create('Ć', 'C'),
            Tuple.Create('Ł', 'L'), Tuple.Create('Ń', 'N'), Tuple.Create('Ó', 'O'), Tuple.Create('Ś', 'S'),
            Tuple.Create('Ż', 'Z'), Tuple.Create('Ź', 'Z')
        };

        foreach (var replacement in replacements)
        {
            input = input.Replace(replacement.Item1, replacement.Item2);
        }

        return input;
    }
}
