// Stand-in for the host's API (Soneta.Business.UI: reports and message boxes); the report service is a plain renderer stand-in, not the product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Soneta.Business.UI
{
    public enum ReportTargets { File }

    public enum ReportFormats { Pdf }

    public class ReportResult
    {
        public Context Context { get; set; }
        public ReportTargets Target { get; set; }
        public ReportFormats OutputFormat { get; set; }
        public string TemplateFileName { get; set; }
    }

    public interface IReportService
    {
        Stream GenerateReport(ReportResult result);
    }

    /// <summary>An answer an action gives back to the user.</summary>
    public class MessageBoxInformation(string caption, string text)
    {
        public string Caption { get; } = caption;
        public string Text { get; } = text;
        public override string ToString() => string.IsNullOrEmpty(Caption) ? Text : $"{Caption}: {Text}";
    }

    /// <summary>
    /// Renderer stand-in: fails when the template file is missing, else gives a one-page PDF that names the template and
    /// lists the context's entries.
    /// </summary>
    internal class ReportService : IReportService
    {
        public Stream GenerateReport(ReportResult result)
        {
            if (!File.Exists(result.TemplateFileName))
                throw new FileNotFoundException($"Nie znaleziono wzorca wydruku {result.TemplateFileName}", result.TemplateFileName);

            var lines = new List<string> { $"Wydruk: {Path.GetFileName(result.TemplateFileName)}" };
            lines.AddRange(result.Context.Entries.Select(e => $"{e.Key.Name}: {e.Value}"));
            return new MemoryStream(Pdf(lines));
        }

        private static byte[] Pdf(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL");
            foreach (var line in lines)
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '");
            text.Append(" ET");
            var content = Latin(text.ToString());

            string[] objects =
            [
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{Encoding.Latin1.GetString(content)}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            ];
            var pdf = new MemoryStream();
            void Write(string s) => pdf.Write(Encoding.Latin1.GetBytes(s));
            Write("%PDF-1.4\n");
            var offsets = new List<long>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Position);
                Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Position;
            Write($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(o => Write($"{o:D10} 00000 n \n"));
            Write($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return pdf.ToArray();
        }

        /// <summary>The standard font's encoding has no Polish letters, so they are written without their marks.</summary>
        private static byte[] Latin(string text) =>
            Encoding.Latin1.GetBytes(new string(text.Normalize(NormalizationForm.FormD)
                .Where(c => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark)
                .Select(c => c switch { 'ł' => 'l', 'Ł' => 'L', > 'ÿ' => '?', _ => c }).ToArray()));
    }
}
