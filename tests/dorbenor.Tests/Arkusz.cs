/*
 * Builds a minimal .xlsx package by hand: a zip archive with the content-types part, the package
 * relationship, a workbook naming one sheet, the workbook's relationship to that sheet, and the
 * sheet's data. Each part is UTF-8 XML with no byte-order mark. Every cell is an inline string, so
 * no shared-strings or styles part is needed. Row and column references come only from each
 * value's position in the arrays.
 */
using System.IO.Compression;
using System.Security;
using System.Text;

namespace dorbenor.Tests;

/// <summary>Writes a one-sheet .xlsx file with text cells, for the import jobs' tests.</summary>
public static class Arkusz
{
    /// <summary>
    /// Writes the rows to a new file at plik and returns the same path, so a test can pass it
    /// straight into a "Plik=" argument. Create mode opens the file as new, so an existing file at
    /// that path makes this throw.
    /// </summary>
    public static string Zapisz(string plik, params string[][] wiersze)
    {
        // Disposing the archive at the end of the method writes the zip's central directory, so
        // the file is complete only once Zapisz has returned.
        using var zip = ZipFile.Open(plik, ZipArchiveMode.Create);
        void Dodaj(string nazwa, string tresc)
        {
            // In Create mode only one entry may be open at a time, so each writer is disposed,
            // which closes its entry, before the next Dodaj call creates another entry.
            using var w = new StreamWriter(zip.CreateEntry(nazwa).Open(), new UTF8Encoding(false));
            w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + tresc);
        }

        const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        Dodaj("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
            + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
            + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
            + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
            + "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
        Dodaj("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + $"<Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
        // The sheet's r:id "rId1" is resolved through xl/_rels/workbook.xml.rels, written next,
        // which points it to worksheets/sheet1.xml.
        Dodaj("xl/workbook.xml", $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{rel}\">"
            + "<sheets><sheet name=\"Arkusz1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
        Dodaj("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + $"<Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
        var dane = new StringBuilder();
        for (var r = 0; r < wiersze.Length; r++)
        {
            dane.Append($"<row r=\"{r + 1}\">");
            // The column letter is 'A' + c, so a row should have at most 26 cells (A to Z). For
            // example, r = 1 and c = 2 give the reference "C2". SecurityElement.Escape turns &, <,
            // >, quotes and apostrophes into entities so that any text stays well-formed XML.
            for (var c = 0; c < wiersze[r].Length; c++)
                dane.Append($"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(wiersze[r][c])}</t></is></c>");
            dane.Append("</row>");
        }
        Dodaj("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>{dane}</sheetData></worksheet>");
        return plik;
    }
}
