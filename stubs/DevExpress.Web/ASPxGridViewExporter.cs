// A plain stand-in for DevExpress ASPx controls (a paid third-party library no registry serves), rendering plain HTML.
// ASPxGridViewExporter: sends the grid's visible data columns and (filtered) rows as a download:
// PDF (PDFsharp), XLSX (ClosedXML), RTF and CSV written by hand. File name: FileName or GridViewID.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.UI;
using ClosedXML.Excel;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.Web.ASPxGridView
{
    public class ASPxGridViewExporter : Control
    {
        public string GridViewID { get; set; }
        public string FileName { get; set; }

        string[][] Table()
        {
            Control grid = null;
            for (Control c = NamingContainer; c != null && grid == null; c = c.NamingContainer) grid = c.FindControl(GridViewID);
            var g = (ASPxGridView)grid;
            var cols = g.VisibleColumns().OfType<GridViewDataColumn>().Where(c => g.Rows.Table.Columns.Contains(c.FieldName ?? "")).ToList();
            var rows = g.Rows.Cast<DataRowView>().Select(r => cols.Select(c => Convert.ToString(r[c.FieldName])).ToArray());
            return new[] { cols.Select(c => c.Caption ?? c.FieldName).ToArray() }.Concat(rows).ToArray();
        }

        void Send(string ext, string contentType, byte[] data)
        {
            var r = Page.Response;
            r.Clear();
            r.ContentType = contentType;
            r.AddHeader("Content-Disposition", "attachment; filename=" + (FileName ?? GridViewID) + "." + ext);
            r.BinaryWrite(data);
            r.End();
        }

        public void WriteCsvToResponse()
        {
            var sb = new StringBuilder();
            foreach (var row in Table())
                sb.Append(string.Join(",", row.Select(v => v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            Send("csv", "text/csv", Encoding.UTF8.GetBytes(sb.ToString()));
        }

        public void WriteRtfToResponse()
        {
            var t = Table();
            var sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs18" + "\n");
            foreach (var row in t)
            {
                sb.Append(@"\trowd\trgaph60");
                for (int i = 1; i <= row.Length; i++) sb.Append(@"\clbrdrt\brdrs\clbrdrl\brdrs\clbrdrb\brdrs\clbrdrr\brdrs\cellx").Append(i * 9000 / Math.Max(1, row.Length));
                foreach (var v in row)
                {
                    sb.Append(@"\pard\intbl ");
                    foreach (char ch in v) sb.Append(ch == '\\' || ch == '{' || ch == '}' ? "\\" + ch : ch > 127 ? "\\u" + (short)ch + "?" : ch.ToString());
                    sb.Append(@"\cell ");
                }
                sb.Append("\\row\n");
            }
            Send("rtf", "application/rtf", Encoding.ASCII.GetBytes(sb.Append("}").ToString()));
        }

        /// <summary>
        /// Unlike DevExpress, whose WriteXlsToResponse writes the older binary .xls format, this
        /// stub sends an .xlsx workbook built with ClosedXML under the same method name.
        /// </summary>
        public void WriteXlsToResponse()
        {
            var t = Table();
            using (var wb = new XLWorkbook())
            using (var ms = new MemoryStream())
            {
                var ws = wb.Worksheets.Add("Sheet1");
                for (int r = 0; r < t.Length; r++)
                    for (int c = 0; c < t[r].Length; c++)
                    {
                        double d;
                        if (r > 0 && double.TryParse(t[r][c], out d)) ws.Cell(r + 1, c + 1).Value = d;
                        else ws.Cell(r + 1, c + 1).Value = t[r][c];
                    }
                wb.SaveAs(ms);
                Send("xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", ms.ToArray());
            }
        }

        // PDFsharp needs a font: the Segoe WP fonts that ship inside PDFsharp.
        class Fonts : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) { return new FontResolverInfo(bold ? "B" : "R"); }
            public byte[] GetFont(string faceName) { return faceName == "B" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP; }
        }
        static readonly object fontLock = new object();

        public void WritePdfToResponse()
        {
            lock (fontLock) if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new Fonts();
            var t = Table();
            var doc = new PdfDocument();
            var font = new XFont("Arial", 8);
            var bold = new XFont("Arial", 8, XFontStyleEx.Bold);
            XGraphics g = null;
            double y = 0, left = 30, width = 0;
            for (int r = 0; r < t.Length; r++)
            {
                if (g == null || y > g.PageSize.Height - 40)
                {
                    var page = doc.AddPage();
                    page.Orientation = PdfSharp.PageOrientation.Landscape;
                    g = XGraphics.FromPdfPage(page);
                    width = (g.PageSize.Width - 2 * left) / Math.Max(1, t[0].Length);
                    y = 40;
                }
                for (int c = 0; c < t[r].Length; c++)
                {
                    string s = t[r][c];
                    while (s.Length > 0 && g.MeasureString(s, font).Width > width - 4) s = s.Substring(0, s.Length - 1);
                    g.DrawString(s, r == 0 ? bold : font, XBrushes.Black, left + c * width, y);
                }
                y += 14;
            }
            using (var ms = new MemoryStream())
            {
                doc.Save(ms, false);
                Send("pdf", "application/pdf", ms.ToArray());
            }
        }
    }
}
