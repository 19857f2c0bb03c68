// Stand-in for the host's API (Soneta.Kasa: bank accounts, transfers and the host's export of transfer files), written for this add-on; not the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Soneta.Business;
using Soneta.Core;
using Soneta.Types;

namespace Soneta.Kasa
{
    /// <summary>Who a transfer goes to: an employee or another subject.</summary>
    public interface IPodmiotKasowy
    {
        string Kod { get; }
        string Nazwa { get; }
        Adres Adres { get; }
    }

    /// <summary>
    /// A bank account number, given as an IBAN ("PL61 1090 ...") or as the 26 digits of a Polish NRB.
    /// </summary>
    public class NumerRachunku(string numer)
    {
        private readonly string plain = new((numer ?? "").Where(char.IsLetterOrDigit).ToArray());

        private string Digits => char.IsLetter(plain.FirstOrDefault()) ? plain[2..] : plain;
        public string Kraj => char.IsLetter(plain.FirstOrDefault()) ? plain[..2].ToUpperInvariant() : "PL";
        /// <summary>The bank's sort code: the eight digits after the check digits.</summary>
        public string Kierunek => Digits.Length >= 10 ? Digits.Substring(2, 8) : "";
        public string PełnyNRB => Digits.Length == 26 ? $"{Digits[..2]} {Group(Digits[2..])}" : Group(Digits);
        public string Pełny => Kraj == "PL" && Digits.Length == 26 ? PełnyNRB : $"{Kraj}{Group(Digits)}";
        public string ToPlain() => Digits;
        public override string ToString() => Pełny;

        private static string Group(string digits) => string.Join(" ", digits.Chunk(4).Select(c => new string(c)));
    }

    public class Bank
    {
        public string Nazwa { get; set; } = "";
        public Adres Adres { get; set; } = new();
    }

    [Table("RachunkiBankowe")]
    public class RachunekBankowy : Row
    {
        public NumerRachunku Numer { get; set; }
        public string SWIFT { get; set; } = "";
        public Bank Bank { get; set; } = new();
    }

    [Table("RachunkiBankowePodmiotu")]
    public class RachunekBankowyPodmiotu : Row
    {
        public RachunekBankowy Rachunek { get; set; }
    }

    public class Waluta(string symbol)
    {
        public string Symbol { get; } = symbol;
    }

    /// <summary>A cash or bank register; a bank one holds its account.</summary>
    [Table("EwidencjeSP")]
    public class EwidencjaSP : Row
    {
        public string Symbol { get; set; }
        public RachunekBankowy Rachunek { get; set; }
        public Waluta Waluta { get; set; }
        public override string ToString() => Symbol;
    }

    public class NumerDokumentu(string symbol, int numer)
    {
        public string Symbol { get; } = symbol;
        public int Numer { get; } = numer;
        public override string ToString() => $"{Symbol}/{Numer}";
    }

    /// <summary>A payment that a transfer settles.</summary>
    public class Platnosc
    {
        public Currency KwotaKsiegi { get; set; }
    }

    public class PozycjaPrzelewu
    {
        /// <summary>The document the transfer pays: a Platnosc, another document, or nothing.</summary>
        public object DokPrzelew { get; set; }
    }

    public enum PrzelewWalutowyKodOplaty { SHA, OUR, BEN, SHAwBEN }

    [Table("Przelewy")]
    public class PrzelewBase : Row
    {
        public NumerDokumentu Numer { get; set; }
        public NumerRachunku RachunekOdbiorcy { get; set; }
        public PrzelewWalutowyKodOplaty KodOplaty { get; set; }
        public Date Data { get; set; }
        public IPodmiotKasowy Podmiot { get; set; }
        public RachunekBankowyPodmiotu Rachunek { get; set; }
        public NumerRachunku RachunekZleceniodawcy { get; set; }
        public Currency Kwota { get; set; }
        public string Tytulem1 { get; set; } = "";
        public string Tytulem2 { get; set; } = "";
        public EwidencjaSP EwidencjaSP { get; set; }
        public List<PozycjaPrzelewu> Pozycje { get; } = [];
        /// <summary>Split payment (MPP).</summary>
        public bool MPP { get; set; }
        public bool IsMPP() => MPP;
        public override string ToString() => Numer?.ToString();
    }

    public class PrzelewWalutowy : PrzelewBase { }

    public static class InformacjaOPrzelewach
    {
        public class Nagłówek(IEnumerable<PrzelewBase> przelewy)
        {
            public IEnumerable<PrzelewBase> Przelewy { get; } = przelewy;
            public Date DataSystemowa => Date.Today;
        }

        public class Stopka(IEnumerable<PrzelewBase> przelewy)
        {
            public IEnumerable<PrzelewBase> Przelewy { get; } = przelewy;
            public int IlośćPrzelewów => Przelewy.Count();
            public Currency WartośćPrzelewów => new(Przelewy.Sum(p => p.Kwota.Value), Przelewy.FirstOrDefault()?.Kwota.Symbol ?? "PLN");
        }
    }

    public class ParametryEksportuPrzelewów
    {
        public enum StronaKodowaEksportu { Windows1250, IBM437, ISO885970_1996 }

        protected StronaKodowaEksportu stronaKodowa;
        protected string domyślneRozszerzenie;

        public EwidencjaSP ZRachunku { get; set; }
        public string ExportPathName { get; set; }

        internal Encoding Encoding => Encoding.GetEncoding(stronaKodowa switch
        {
            StronaKodowaEksportu.IBM437 => 437,
            StronaKodowaEksportu.ISO885970_1996 => 28597,
            _ => 1250,
        });

        internal string Rozszerzenie => domyślneRozszerzenie;
    }

    /// <summary>
    /// A transfer file format. Eksportuj is the host's export: it writes the header, each transfer and the footer through
    /// Serialize into a file in the format's code page, adding the format's extension when the path has none.
    /// </summary>
    public abstract class FormatEksportuPrzelewówSerializer
    {
        public abstract Type ParametersType { get; }

        protected abstract void Serialize(TextWriter stream, ParametryEksportuPrzelewów stdp, object value);

        public string Eksportuj(EwidencjaSP zRachunku, IReadOnlyList<PrzelewBase> przelewy, string path)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var parametry = (ParametryEksportuPrzelewów)Activator.CreateInstance(ParametersType);
            if (string.IsNullOrEmpty(Path.GetExtension(path)))
                path += "." + parametry.Rozszerzenie;
            parametry.ZRachunku = zRachunku;
            parametry.ExportPathName = path;

            using var writer = new StreamWriter(path, false, parametry.Encoding);
            Serialize(writer, parametry, new InformacjaOPrzelewach.Nagłówek(przelewy));
            foreach (var przelew in przelewy)
                Serialize(writer, parametry, przelew);
            Serialize(writer, parametry, new InformacjaOPrzelewach.Stopka(przelewy));
            return path;
        }
    }

    public abstract class FormatSwiftMt100Serializer : FormatEksportuPrzelewówSerializer { }
}
