// Part of the DevExpress WinForms v19.1 stand-in: the rows and columns a grid or pivot grid shows,
// written to xlsx (ClosedXML), docx (Open XML SDK), pdf (PDFsharp), html and rtf.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.StandIn
{
    /// <summary>What a grid shows: the column headers and, per row, each cell's value and text.</summary>
    internal sealed class ExportTable
    {
        public List<string> Headers { get; } = new List<string>();
        public List<object[]> Values { get; } = new List<object[]>();
        public List<string[]> Texts { get; } = new List<string[]>();

        /// <summary>
        /// Lays the table out on pages as the printing system does: each column as wide as its widest text, header or
        /// cell (width gives a text's width with padding, true for a header), at most the page width; as many columns
        /// side by side as the page holds, the rest continued on further pages; for each run of rows a page holds, each
        /// group of columns in turn.
        /// </summary>
        public List<(int[] Columns, List<string[]> Rows)> Pages(Func<string, bool, double> width, double pageWidth, int rowsPerPage, out double[] widths)
        {
            widths = Headers.Select((h, c) => Math.Min(pageWidth, Texts.Select(r => width(c < r.Length ? r[c] : "", false)).Concat(new[] { width(h, true) }).Max())).ToArray();
            var groups = new List<List<int>> { new List<int>() };
            var used = 0.0;
            for (var c = 0; c < widths.Length; c++)
            {
                if (groups.Last().Count > 0 && used + widths[c] > pageWidth)
                {
                    groups.Add(new List<int>());
                    used = 0;
                }
                groups.Last().Add(c);
                used += widths[c];
            }
            var pages = new List<(int[], List<string[]>)>();
            var row = 0;
            do
            {
                var rows = Texts.Skip(row).Take(rowsPerPage).ToList();
                pages.AddRange(groups.Select(g => (g.ToArray(), rows)));
                row += rowsPerPage;
            } while (row < Texts.Count);
            return pages;
        }
    }

    internal static class Exporter
    {
        /// <summary>
        /// Only the shown rows' headers, values and texts are written, so groups, sorting, filters
        /// and summaries never reach the sheet, unlike the data-aware XLSX export of DevExpress,
        /// which carries a view's grouping and totals into the workbook.
        /// </summary>
        public static void ToXlsx(ExportTable table, string path)
        {
            using (var book = new XLWorkbook())
            {
                var sheet = book.AddWorksheet("Sheet1");
                for (var c = 0; c < table.Headers.Count; c++)
                {
                    sheet.Cell(1, c + 1).Value = table.Headers[c];
                    sheet.Cell(1, c + 1).Style.Font.Bold = true;
                }
                for (var r = 0; r < table.Texts.Count; r++)
                    for (var c = 0; c < table.Headers.Count; c++)
                    {
                        var value = table.Values[r][c];
                        var cell = sheet.Cell(r + 2, c + 1);
                        if (DataAccess.IsNumber(value)) cell.Value = Convert.ToDouble(value);
                        else if (value is DateTime d) cell.Value = d;
                        else cell.Value = table.Texts[r][c];
                    }
                sheet.Columns().AdjustToContents();
                book.SaveAs(path);
            }
        }

        public static void ToDocx(ExportTable table, string path)
        {
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                var border = new TableBorders(new TopBorder { Val = BorderValues.Single }, new BottomBorder { Val = BorderValues.Single },
                    new LeftBorder { Val = BorderValues.Single }, new RightBorder { Val = BorderValues.Single },
                    new InsideHorizontalBorder { Val = BorderValues.Single }, new InsideVerticalBorder { Val = BorderValues.Single });
                var grid = new Table(new TableProperties(border));
                grid.Append(Row(table.Headers, true));
                foreach (var row in table.Texts) grid.Append(Row(row, false));
                main.Document = new Document(new Body(grid, new SectionProperties(new PageSize { Width = 16838U, Height = 11906U, Orient = PageOrientationValues.Landscape })));
                main.Document.Save();
            }
        }

        private static TableRow Row(IEnumerable<string> texts, bool bold)
        {
            var row = new TableRow();
            foreach (var text in texts)
            {
                var run = new Run(new Text(text ?? "") { Space = SpaceProcessingModeValues.Preserve });
                if (bold) run.RunProperties = new RunProperties(new Bold());
                row.Append(new TableCell(new Paragraph(run)));
            }
            return row;
        }

        public static void ToHtml(ExportTable table, string path)
        {
            var html = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">\n<tr>");
            foreach (var h in table.Headers) html.Append("<th>").Append(WebUtility.HtmlEncode(h)).Append("</th>");
            html.Append("</tr>\n");
            foreach (var row in table.Texts)
            {
                html.Append("<tr>");
                foreach (var t in row) html.Append("<td>").Append(WebUtility.HtmlEncode(t)).Append("</td>");
                html.Append("</tr>\n");
            }
            html.Append("</table>\n</body></html>\n");
            File.WriteAllText(path, html.ToString(), new UTF8Encoding(false));
        }

        public static void ToRtf(ExportTable table, string path)
        {
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\fs16" + "\n");
            var width = table.Headers.Count == 0 ? 0 : 14000 / table.Headers.Count;
            void AddRow(IEnumerable<string> cells, bool bold)
            {
                rtf.Append(@"\trowd\trgaph60");
                for (var c = 1; c <= table.Headers.Count; c++) rtf.Append(@"\clbrdrt\brdrs\clbrdrl\brdrs\clbrdrb\brdrs\clbrdrr\brdrs\cellx").Append(c * width);
                rtf.Append('\n');
                foreach (var cell in cells) rtf.Append(@"\pard\intbl").Append(bold ? @"\b " : " ").Append(RtfText(cell)).Append(bold ? @"\b0\cell" : @"\cell").Append('\n');
                rtf.Append(@"\row").Append('\n');
            }
            AddRow(table.Headers, true);
            foreach (var row in table.Texts) AddRow(row, false);
            rtf.Append('}');
            File.WriteAllText(path, rtf.ToString(), Encoding.ASCII);
        }

        private static string RtfText(string text)
        {
            var sb = new StringBuilder();
            foreach (var ch in text ?? "")
            {
                if (ch == '\\' || ch == '{' || ch == '}') sb.Append('\\').Append(ch);
                else if (ch > 127) sb.Append(@"\u").Append((short)ch).Append('?');
                else if (ch == '\n') sb.Append(@"\line ");
                else if (ch != '\r') sb.Append(ch);
            }
            return sb.ToString();
        }

        public static void ToPdf(ExportTable table, string path, bool landscape)
        {
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FileFontResolver();
            // WinAnsi keeps each text readable in the page's content.
            var font = new XFont("Arial", 8, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            var bold = new XFont("Arial", 8, XFontStyleEx.Bold, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            using (var doc = new PdfDocument())
            {
                // PDFsharp 6.2 ends its Flate streams without the zlib checksum (Adler-32) that readers check: streams are written plain.
                doc.Options.NoCompression = true;
                doc.Options.CompressContentStreams = false;
                const double margin = 36, rowHeight = 12;
                var size = landscape ? new XSize(842, 595) : new XSize(595, 842);
                double[] widths;
                List<(int[] Columns, List<string[]> Rows)> pages;
                using (var measure = XGraphics.CreateMeasureContext(size, XGraphicsUnit.Point, XPageDirection.Downwards))
                    pages = table.Pages((text, header) => measure.MeasureString(Text(text), header ? bold : font).Width + 4, size.Width - 2 * margin,
                        Math.Max(1, (int)((size.Height - 2 * margin) / rowHeight) - 1), out widths);
                foreach (var (columns, rows) in pages)
                {
                    var page = doc.AddPage();
                    page.Orientation = landscape ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait;
                    using (var gfx = XGraphics.FromPdfPage(page))
                    {
                        var y = margin;
                        DrawRow(gfx, table.Headers.ToArray(), columns, widths, margin, ref y, rowHeight, bold);
                        foreach (var row in rows) DrawRow(gfx, row, columns, widths, margin, ref y, rowHeight, font);
                    }
                }
                doc.Save(path);
            }
        }

        private static void DrawRow(XGraphics gfx, string[] cells, int[] columns, double[] widths, double left, ref double y, double height, XFont font)
        {
            var x = left;
            foreach (var c in columns)
            {
                gfx.DrawRectangle(XPens.Gray, x, y, widths[c], height);
                gfx.DrawString(Fit(gfx, c < cells.Length ? cells[c] : "", font, widths[c] - 4), font, XBrushes.Black, new XRect(x + 2, y, widths[c] - 4, height), XStringFormats.CenterLeft);
                x += widths[c];
            }
            y += height;
        }

        private static string Text(string text) => (text ?? "").Replace("\r", " ").Replace("\n", " ");

        private static string Fit(XGraphics gfx, string text, XFont font, double width)
        {
            text = Text(text);
            while (text.Length > 0 && gfx.MeasureString(text, font).Width > width) text = text.Substring(0, text.Length - 1);
            return text;
        }

        /// <summary>Gives PDFsharp the first TrueType font found on this machine for every family.</summary>
        private sealed class FileFontResolver : IFontResolver
        {
            private static readonly string[] Folders = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" };

            private readonly Lazy<string[]> _files = new Lazy<string[]>(() => Folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                .SelectMany(f => Directory.GetFiles(f, "*.ttf", SearchOption.AllDirectories)).ToArray());

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                return new FontResolverInfo(isBold ? "bold" : "regular");
            }

            public byte[] GetFont(string faceName)
            {
                var files = _files.Value;
                var wanted = faceName == "bold" ? new[] { "arialbd.ttf", "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf" } : new[] { "arial.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf" };
                var file = wanted.Select(w => files.FirstOrDefault(f => Path.GetFileName(f).Equals(w, StringComparison.OrdinalIgnoreCase))).FirstOrDefault(f => f != null)
                           ?? files.FirstOrDefault() ?? throw new FileNotFoundException("No TrueType font found for the PDF export.");
                return File.ReadAllBytes(file);
            }
        }
    }
}
