/*
 * These tests exercise the DorbeNor.Utils helpers: CsvWriter and CsvReader driven by CsvColumn
 * attributes and header settings, CsvReaderRow.Get parsing, EnovaConfig storing typed values under
 * a path of configuration nodes, and the string, math, context and session-listener extensions.
 * CSV tests work on in-memory streams and compare normalised text. Configuration and context tests
 * open a session on a new Database for each test, so values written by one test cannot be seen by
 * another.
 */
using System.Globalization;
using System.Text;
using DorbeNor.Utils.Core;
using DorbeNor.Utils.Core.Parsers.Csv;
using DorbeNor.Utils.Enova;
using DorbeNor.Utils.Enova.ExtensionMethods;
using DorbeNor.Utils.ExtensionMethods;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Config;
using Soneta.Kadry;
using Xunit;

namespace dorbenor.Tests;

/// <summary>DorbeNor.Utils: CSV, settings in the configuration tree, string and context helpers.</summary>
public class UtilsTests
{
    /// <summary>
    /// Kod is declared after Kwota but has Index 0, so it is written first. Pominiete has no
    /// CsvColumn and is not written.
    /// </summary>
    private class Wiersz
    {
        [CsvColumn("Kwota", 1, Format = "0.00")] public decimal Kwota { get; set; }
        [CsvColumn("Kod", 0)] public string Kod { get; set; } = "";
        public string Pominiete { get; set; } = "x";
    }

    /// <summary>
    /// One column has a header name and the other has none, which the writer refuses.
    /// </summary>
    private class Czesciowy
    {
        [CsvColumn("A", 0)] public int A { get; set; }
        [CsvColumn(null, 1)] public int B { get; set; }
    }

    /// <summary>
    /// Every column has a null name, so no header row is written.
    /// </summary>
    private class BezNaglowka
    {
        [CsvColumn(null, 0)] public int A { get; set; }
        [CsvColumn(null, 1)] public int B { get; set; }
    }

    /// <summary>
    /// The writer is disposed before the stream is read, so everything it buffered reaches the
    /// MemoryStream. MemoryStream.ToArray still works after the stream is closed. Line endings are
    /// normalised to \n, so expectations can be written with \n.
    /// </summary>
    private static string Zapisz(Action<CsvWriter> zapis)
    {
        var stream = new MemoryStream();
        using (var writer = new CsvWriter(stream))
            zapis(writer);
        return Encoding.UTF8.GetString(stream.ToArray()).ReplaceLineEndings("\n");
    }

    [Fact]
    public void CsvWriter_writes_the_header_once_and_the_columns_by_Index()
    {
        var csv = Zapisz(w =>
        {
            w.WriteRow(new Wiersz { Kod = "A1", Kwota = 12.5m });
            w.WriteRow(new Wiersz { Kod = "B\"2", Kwota = 3m });
        });

        // Each field is quoted, an embedded quote is doubled, and Format "0.00" turns 12.5 into
        // 12.50 and 3 into 3.00.
        Assert.Equal("\"Kod\",\"Kwota\"\n\"A1\",\"12.50\"\n\"B\"\"2\",\"3.00\"\n", csv);
        Assert.Equal("\"1\",\"2\"\n", Zapisz(w => w.WriteRow(new BezNaglowka { A = 1, B = 2 })));
    }

    [Fact]
    public void CsvWriter_follows_Quote_Delimiter_FixedColumnCount_and_CultureInfo()
    {
        var csv = Zapisz(w =>
        {
            // With no quote character, fields are written bare. pl-PL then gives 12,50, and
            // IgnoreHeader drops the header row.
            w.Quote = null;
            w.Delimiter = ';';
            w.CultureInfo = CultureInfo.GetCultureInfo("pl-PL");
            w.IgnoreHeader = true;
            w.WriteRow(new Wiersz { Kod = "A1", Kwota = 12.5m });
            // FixedColumnCount pads or cuts each row. With 3, the two values become "a;b;" with an
            // empty third field. With 1, the row is cut to "a".
            w.FixedColumnCount = 3;
            w.WriteRow("a", "b");
            w.FixedColumnCount = 1;
            w.WriteRow("a", "b");
        });

        Assert.Equal("A1;12,50\na;b;\na\n", csv);
    }

    [Fact]
    public void CsvWriter_refuses_partial_headers() =>
        Assert.Throws<Exception>(() => Zapisz(w => w.WriteRow(new Czesciowy())));

    private static List<CsvReaderRow> Czytaj(string csv, HeaderBehavior header, out CsvReader reader)
    {
        // The reader is passed back as well, so its LineNumber can be checked after ToList has
        // consumed it.
        reader = new CsvReader(new MemoryStream(Encoding.UTF8.GetBytes(csv))) { Header = header };
        return reader.ToList();
    }

    [Theory]
    [InlineData(HeaderBehavior.NoHeader, 2, false)]
    [InlineData(HeaderBehavior.Ignore, 1, false)]
    [InlineData(HeaderBehavior.AsFirstRecord, 2, true)]
    public void CsvReader_reads_the_first_line_by_its_header_behavior(HeaderBehavior header, int wiersze, bool naglowek)
    {
        var rows = Czytaj("\"Kod\",\"Kwota\"\n\"A\"\"1\",\"\"12.50\"\"\n", header, out var reader);

        Assert.Equal(wiersze, rows.Count);
        Assert.Equal(naglowek, rows[0].IsHeader);
        Assert.Equal(["A\"1", "12.50"], rows[^1]);
        Assert.Equal(2, rows[^1].LineNumber);
        Assert.Equal(2, reader.LineNumber);
    }

    [Fact]
    public void CsvReader_can_be_enumerated_once()
    {
        Czytaj("a\n", HeaderBehavior.NoHeader, out var reader);
        // Czytaj has already enumerated this reader once, and a second pass throws.
        Assert.Throws<Exception>(() => reader.ToList());
    }

    [Fact]
    public void CsvReaderRow_Get_parses_decimal_points_only()
    {
        var row = new CsvReaderRow("3.14", "-1.5", "42", "1,5");

        Assert.Equal(3.14m, row.Get<decimal>(0));
        Assert.Equal(3.14, row.Get<double>(0));
        Assert.Equal(42, row.Get<int>(2));
        // The comma in "1,5" parses only because pl-PL is passed explicitly.
        Assert.Equal(1.5f, row.Get<float>(3, CultureInfo.GetCultureInfo("pl-PL")));
        // The same parser that reads 3.14 and 42 is expected to refuse "-1.5" for decimal.
        Assert.Throws<FormatException>(() => row.Get<decimal>(1));
    }

    private enum Tryb { Brak, Pelny }

    /// <summary>
    /// Subclass that exposes EnovaConfig's protected SetValue, GetValue and GetNode to the tests.
    /// </summary>
    private class Ustawienia(ISessionable session, params string[] path) : EnovaConfig(session, path)
    {
        public void Set<T>(string name, T value) => SetValue(name, value);
        public T Get<T>(string name, T defaultValue = default!) => GetValue(name, defaultValue);
        public CfgNode Node() => GetNode();
    }

    private static Session Sesja() => new Login(new Database(), "Administrator").CreateSession(false, false);

    [Fact]
    public void EnovaConfig_stores_values_under_the_path_and_reads_them_back()
    {
        using var session = Sesja();
        var ustawienia = new Ustawienia(session, "DorbeNor", "Eksport");

        ustawienia.Set("Folder", "C:\\eksport");
        ustawienia.Set("Dni", 14);
        ustawienia.Set("Tryb", Tryb.Pelny);
        ustawienia.Set("Klucz", new byte[] { 1, 2, 3 });

        // A second instance on the same path reads the values back, so they live in the
        // configuration nodes, not in the instance.
        var odczyt = new Ustawienia(session, "DorbeNor", "Eksport");
        Assert.Equal("C:\\eksport", odczyt.Get<string>("Folder"));
        Assert.Equal(14, odczyt.Get<int>("Dni"));
        Assert.Equal(Tryb.Pelny, odczyt.Get<Tryb>("Tryb"));
        Assert.Equal(new byte[] { 1, 2, 3 }, odczyt.Get<byte[]>("Klucz"));
        // The enum is stored as its name, "Pelny", not as its number.
        Assert.Equal("Pelny", odczyt.Node().FindAttribute("Tryb", false).Value);
        // The path "DorbeNor", "Eksport" becomes a parent node with a child node.
        Assert.Equal(["DorbeNor", "Eksport"], new[] { odczyt.Node().Parent.Name, odczyt.Node().Name });
    }

    [Fact]
    public void EnovaConfig_cuts_names_to_their_last_40_characters()
    {
        using var session = Sesja();
        var ustawienia = new Ustawienia(session, "DorbeNor");
        var koniec = new string('x', 40);

        // Both names keep only their last 40 characters, the 40 x's, so the second write
        // overwrites the first. Any name with the same ending, such as "C" plus the x's, then
        // reads 2.
        ustawienia.Set("A" + koniec, 1);
        ustawienia.Set("B" + koniec, 2);

        Assert.Equal(2, ustawienia.Get<int>("C" + koniec));
    }

    [Fact]
    public void EnovaConfig_gives_the_default_for_a_missing_setting_and_creates_nothing()
    {
        using var session = Sesja();
        // Comparing the node count before and after shows that reading a missing path returns the
        // default, 7, without adding nodes.
        var wezly = BusinessModule.GetInstance(session).CfgNodes.Count();

        Assert.Equal(7, new Ustawienia(session, "Brak", "Wezla").Get("Dni", 7));
        Assert.Equal(wezly, BusinessModule.GetInstance(session).CfgNodes.Count());
        // Blank path parts are rejected when the object is built.
        Assert.Throws<ArgumentException>(() => new Ustawienia(session, " ", ""));
    }

    [Fact]
    public void StringExtensions_give_what_their_comments_say()
    {
        Assert.Equal("b", "a[b]c[d]".FindBetween("[", "]"));
        // With an empty start marker, FindBetween takes from the beginning of the string, newlines
        // included.
        Assert.Equal("a\nb", "a\nb]c".FindBetween("", "]"));
        Assert.Equal("[b]", "a[b]c".FindBetween("[", "]", true));
        Assert.Equal("", ((string)null!).FindBetween("[", "]"));
        Assert.Equal("abc", "abc".Left(10));
        // A negative length gives an empty string rather than throwing.
        Assert.Equal("", "abc".Left(-1));
        Assert.Equal("def", "abcdef".Right(3));
        Assert.Equal("abc", "abc".Right(10));
        // Three pad characters split as one on the left and two on the right.
        Assert.Equal("*ab**", "ab".PadCenter(5, '*'));
        // Each earlier argument is replaced by the last one, so both "-" and "_" become " ".
        Assert.Equal("x x x", "x-x_x".ReplaceWithLast("-", "_", " "));
        // Pairs are applied in order: x becomes y, then y becomes z. An odd number of arguments
        // throws ArgumentException.
        Assert.Equal("z", "x".ReplaceByPair("x", "y", "y", "z"));
        Assert.Throws<ArgumentException>(() => "x".ReplaceByPair("x"));
        // Empty entries are dropped, and a whitespace-only string gives no entries at all.
        Assert.Equal(["1", "2"], "1;;2".Separate(";"));
        Assert.Empty(" ".Separate(";"));
        Assert.Equal("Raport", "Raport.pdf".TrimSuffix(".pdf"));
        Assert.Equal("pdf", "Raport.pdf".TrimPrefix("Raport."));
        Assert.True("abc".ContainsAny("x", "b") && !"abc".ContainsAll("a", "x"));
        Assert.Equal("Abc", "abc".ToUpperFirst());
    }

    [Fact]
    public void MathUtils_Clamp_keeps_the_bounds() =>
        Assert.Equal([5, 0, 3], new[] { MathUtils.Clamp(7, 0, 5), MathUtils.Clamp(-1, 0, 5), MathUtils.Clamp(3, 0, 5) });

    [Fact]
    public void ContextExtensions_Get_finds_an_entry_by_its_type()
    {
        using var session = Sesja();
        // The context built on the session already holds that session, which Get<Session> below
        // finds.
        var context = new Context(session);
        var pracownik = new Pracownik { Kod = "001" };
        context.Set(pracownik);

        Assert.Same(pracownik, context.Get<Pracownik>());
        Assert.Same(session, context.Get<Session>());
        Assert.Null(context.Get<Uri>());
        // A missing type gives null by default, or KeyNotFoundException when true is passed.
        Assert.Throws<KeyNotFoundException>(() => context.Get<Uri>(true));
    }

    /// <summary>
    /// Overrides only OnAdded, so only added rows are counted.
    /// </summary>
    private class Licznik : SessionListenerBase
    {
        public int Dodane { get; private set; }
        public override void OnAdded(Row row) => Dodane++;
    }

    [Fact]
    public void SessionListenerBase_lets_a_subclass_handle_only_what_it_overrides()
    {
        // The calls go through ISessionListener. The base class's handlers for delete and save do
        // nothing, even with a null argument, so only OnAdded changes the count.
        ISessionListener listener = new Licznik();
        var row = new Pracownik();

        listener.OnDeleted(row);
        listener.Saved(null!);
        listener.OnAdded(row);

        Assert.Equal(1, ((Licznik)listener).Dodane);
    }
}
