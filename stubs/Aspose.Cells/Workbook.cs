// Stand-in for Aspose.Cells: the workbook is held by ClosedXML (XLS and ODS first made xlsx by
// LibreOffice, an encrypted xlsx first decrypted by msoffcrypto-tool, CSV read as text rows). A PDF
// save hands a copy of the workbook as it stands to LibreOffice, which leaves the hidden sheets out;
// a text save writes the active sheet's rows.
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using Stubs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        internal XLWorkbook Book;
        private readonly List<string> temps = new List<string>();

        public Workbook(string file) : this(file, null) { }

        public Workbook(string file, LoadOptions options)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".csv" || options is TxtLoadOptions)
            {
                // Text loading here guesses the separator and takes only an encoding from
                // TxtLoadOptions, while Aspose's TxtLoadOptions name the separator themselves, a
                // comma by default.
                Book = ReadCsv(file, (options as TxtLoadOptions)?.Encoding ?? Encoding.UTF8);
            }
            else
            {
                if (ext != ".xls" && Tools.IsCompoundFile(file))
                {
                    // An encrypted xlsx is an OLE compound file holding the encrypted package.
                    if (options == null)
                        throw new InvalidOperationException("The workbook is encrypted and needs a password");
                    bool opened = Tools.TryDecryptOffice(file, options.Password, out string plain);
                    if (!opened)
                    {
                        Directory.Delete(Path.GetDirectoryName(plain), true);
                        // Both a missing and a wrong password raise InvalidOperationException in
                        // this stub, where Aspose raises its CellsException.
                        throw new InvalidOperationException("Invalid password");
                    }
                    temps.Add(Path.GetDirectoryName(plain));
                    file = plain;
                }
                else if (ext == ".xls" || ext == ".ods")
                {
                    temps.Add(Tools.NewTempFolder());
                    file = Tools.Soffice(file, "xlsx", temps.Last());
                }
                Book = new XLWorkbook(file);
            }
            Worksheets = new WorksheetCollection(this);
        }

        public WorksheetCollection Worksheets { get; }

        public void Save(string file, SaveOptions options)
        {
            if (options is TxtSaveOptions txt)
            {
                File.WriteAllText(file, Worksheets[Worksheets.ActiveSheetIndex].Cells.ToText(txt.SeparatorString ?? ""), new UTF8Encoding(false));
                return;
            }
            var pdf = (PdfSaveOptions)options;
            IXLWorksheet first = Book.Worksheets.FirstOrDefault(w => w.Visibility == XLWorksheetVisibility.Visible);
            foreach (IXLWorksheet ws in Book.Worksheets)
                ws.TabSelected = ws == first;
            first?.SetTabActive();
            // ClosedXML builds each save on the file last saved, so the copies stay until Dispose.
            temps.Add(Tools.NewTempFolder());
            string copy = Path.Combine(temps.Last(), "book.xlsx");
            Book.SaveAs(copy);
            // ClosedXML keeps a loaded fitToPage="false", which makes LibreOffice ignore the fit.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(copy, true))
                foreach (S.Sheet sheet in doc.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>())
                {
                    IXLPageSetup ps = Book.Worksheet(sheet.Name).PageSetup;
                    S.Worksheet ws = ((WorksheetPart)doc.WorkbookPart.GetPartById(sheet.Id)).Worksheet;
                    if ((ps.PagesWide > 0 || ps.PagesTall > 0) && ws.SheetProperties?.PageSetupProperties != null)
                        ws.SheetProperties.PageSetupProperties.FitToPage = true;
                }
            string filter = "pdf:calc_pdf_Export:{" +
                "\"SelectPdfVersion\":{\"type\":\"long\",\"value\":\"" + (pdf.Compliance == Rendering.PdfCompliance.PdfA1b ? 1 : 0) + "\"}," +
                "\"ReduceImageResolution\":{\"type\":\"boolean\",\"value\":\"true\"}," +
                "\"MaxImageResolution\":{\"type\":\"long\",\"value\":\"" + pdf.Dpi + "\"}," +
                "\"Quality\":{\"type\":\"long\",\"value\":\"" + pdf.Quality + "\"}}";
            File.Copy(Tools.Soffice(copy, filter, temps.Last()), file, true);
        }

        public void Dispose()
        {
            Book?.Dispose();
            foreach (string dir in temps)
                try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// One sheet named after the file holding the text rows; the separator is the first line's
        /// most frequent of comma, semicolon and tab, and double quotes enclose a value.
        /// </summary>
        private static XLWorkbook ReadCsv(string file, Encoding encoding)
        {
            string text = File.ReadAllText(file, encoding);
            string firstLine = text.Split('\n')[0];
            char sep = new[] { ',', ';', '\t' }.OrderByDescending(c => firstLine.Count(x => x == c)).First();
            string name = Regex.Replace(Path.GetFileNameWithoutExtension(file), @"[\[\]:*?/\\]", "_");
            var book = new XLWorkbook();
            IXLWorksheet ws = book.AddWorksheet(name.Length == 0 ? "Sheet1" : name.Substring(0, Math.Min(31, name.Length)));
            int row = 1, col = 1;
            var value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted && c == '"' && i + 1 < text.Length && text[i + 1] == '"') { value.Append('"'); i++; }
                else if (c == '"') quoted = !quoted;
                else if (quoted || (c != sep && c != '\n' && c != '\r')) value.Append(c);
                else if (c != '\r')
                {
                    // Every value is stored as text here, unlike Aspose, whose text loading turns
                    // numbers and dates into typed cell values by default.
                    if (value.Length > 0) ws.Cell(row, col).SetValue(value.ToString());
                    value.Clear();
                    if (c == sep) col++;
                    else { row++; col = 1; }
                }
            }
            return book;
        }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets;

        internal WorksheetCollection(Workbook book)
        {
            sheets = book.Book.Worksheets.Select(w => new Worksheet(w)).ToList();
            ActiveSheetIndex = Math.Max(0, sheets.FindIndex(s => s.XL.TabActive));
        }

        public int Count => sheets.Count;
        public Worksheet this[int index] => sheets[index];
        public int ActiveSheetIndex { get; set; }

        public IEnumerator<Worksheet> GetEnumerator() { return sheets.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet XL;

        internal Worksheet(IXLWorksheet ws)
        {
            XL = ws;
            Cells = new Cells(ws);
            Shapes = new Shapes(ws);
            PageSetup = new PageSetup(ws.PageSetup);
        }

        public string Name => XL.Name;
        public bool IsVisible
        {
            get => XL.Visibility == XLWorksheetVisibility.Visible;
            set => XL.Visibility = value ? XLWorksheetVisibility.Visible : XLWorksheetVisibility.Hidden;
        }
        public Cells Cells { get; }
        public Shapes Shapes { get; }
        public PageSetup PageSetup { get; }

        /// <summary>
        /// ignoreError has no effect in this stub; in Aspose it decides whether hiding the last
        /// visible sheet is let through without an error.
        /// </summary>
        public void SetVisible(bool isVisible, bool ignoreError) { IsVisible = isVisible; }
        public void AutoFitColumns() { XL.ColumnsUsed().AdjustToContents(); }
    }

    public class Cells
    {
        private readonly IXLWorksheet ws;

        internal Cells(IXLWorksheet ws) { this.ws = ws; }

        public int MaxDataRow => (ws.LastRowUsed()?.RowNumber() ?? 0) - 1;

        /// <summary>
        /// The cells that hold a value or a format; null when there are none.
        /// </summary>
        public Range MaxDisplayRange
        {
            get
            {
                IXLRange used = ws.RangeUsed(XLCellsUsedOptions.All);
                return used == null ? null : new Range(used);
            }
        }

        public void DeleteBlankColumns()
        {
            for (int c = ws.LastColumnUsed()?.ColumnNumber() ?? 0; c >= 1; c--)
                if (ws.Column(c).IsEmpty())
                    ws.Column(c).Delete();
        }

        /// <summary>
        /// The first cell after previousCell (row by row) whose shown value contains the text
        /// (ignoring case) or matches the Regex.
        /// </summary>
        public Cell Find(object what, Cell previousCell, FindOptions findOptions)
        {
            Regex regex = what as Regex ?? (findOptions.RegexKey ? new Regex(what?.ToString()) : null);
            string text = what?.ToString() ?? "";
            IXLAddress after = previousCell?.XL.Address;
            IXLCell found = ws.CellsUsed(XLCellsUsedOptions.AllContents)
                .OrderBy(c => c.Address.RowNumber).ThenBy(c => c.Address.ColumnNumber)
                .Where(c => after == null || c.Address.RowNumber > after.RowNumber || (c.Address.RowNumber == after.RowNumber && c.Address.ColumnNumber > after.ColumnNumber))
                .FirstOrDefault(c => regex?.IsMatch(Text(c)) ?? Text(c).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            return found == null ? null : new Cell(found);
        }

        /// <summary>
        /// The rows from A1 to the last used cell, values joined by the separator (quoted when they
        /// hold it, a quote or a line break), each row ended by CRLF.
        /// </summary>
        internal string ToText(string separator)
        {
            var sb = new StringBuilder();
            int lastCol = ws.LastColumnUsed()?.ColumnNumber() ?? 0;
            for (int r = 1; r <= (ws.LastRowUsed()?.RowNumber() ?? 0); r++)
            {
                for (int c = 1; c <= lastCol; c++)
                {
                    string v = Text(ws.Cell(r, c));
                    if ((separator.Length > 0 && v.Contains(separator)) || v.IndexOfAny(new[] { '"', '\r', '\n' }) >= 0)
                        v = "\"" + v.Replace("\"", "\"\"") + "\"";
                    sb.Append(c > 1 ? separator : "").Append(v);
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The value as shown; a formula that ClosedXML cannot evaluate gives its stored result.
        /// </summary>
        private static string Text(IXLCell cell)
        {
            try { return cell.GetFormattedString(); }
            catch (Exception) { return cell.CachedValue.ToString(); }
        }

        /// <summary>
        /// The scale (at most 1) at which the used columns fit the printable width of the paper.
        /// </summary>
        internal double PageScale()
        {
            IXLPageSetup ps = ws.PageSetup;
            double[] mm;
            switch (ps.PaperSize)
            {
                case XLPaperSize.A3Paper: mm = new[] { 297.0, 420 }; break;
                case XLPaperSize.A5Paper: mm = new[] { 148.0, 210 }; break;
                case XLPaperSize.LetterPaper: mm = new[] { 215.9, 279.4 }; break;
                case XLPaperSize.LegalPaper: mm = new[] { 215.9, 355.6 }; break;
                default: mm = new[] { 210.0, 297 }; break;
            }
            double paper = (ps.PageOrientation == XLPageOrientation.Landscape ? mm[1] : mm[0]) / 25.4 * 72;
            double printable = paper - (ps.Margins.Left + ps.Margins.Right) * 72;
            // Columns from A to the last used one; a column of width w (characters of the default font)
            // takes w * 7 + 5 pixels, 3/4 pt each.
            double used = Enumerable.Range(1, ws.LastColumnUsed()?.ColumnNumber() ?? 0).Select(ws.Column)
                .Where(c => !c.IsHidden).Sum(c => (c.Width * 7 + 5) * 0.75);
            return used <= printable ? 1 : printable / used;
        }
    }

    public class Range : IEnumerable
    {
        private readonly IXLRange range;

        internal Range(IXLRange range) { this.range = range; }

        public IEnumerator GetEnumerator() { return range.Cells().Select(c => new Cell(c)).GetEnumerator(); }
    }

    public class Cell
    {
        internal readonly IXLCell XL;

        internal Cell(IXLCell cell) { XL = cell; }
    }

    public class Shapes
    {
        private readonly IXLWorksheet ws;

        internal Shapes(IXLWorksheet ws) { this.ws = ws; }

        /// <summary>
        /// The pictures: ClosedXML holds no other drawing objects.
        /// </summary>
        public int Count => ws.Pictures.Count;
    }

    public class PageSetup
    {
        private static readonly XLPaperSize[] Papers = { XLPaperSize.A4Paper, XLPaperSize.A3Paper, XLPaperSize.A5Paper, XLPaperSize.LetterPaper, XLPaperSize.LegalPaper };
        private readonly IXLPageSetup ps;

        internal PageSetup(IXLPageSetup ps) { this.ps = ps; }

        public int FitToPagesWide { get => ps.PagesWide; set => ps.PagesWide = value; }
        public int FitToPagesTall { get => ps.PagesTall; set => ps.PagesTall = value; }
        public PaperSizeType PaperSize
        {
            // Any paper size other than these five reads as PaperA4 here, where Aspose reports the
            // sheet's actual paper size.
            get => (PaperSizeType)Math.Max(0, Array.IndexOf(Papers, ps.PaperSize));
            set => ps.PaperSize = Papers[(int)value];
        }
        public PageOrientationType Orientation
        {
            get => ps.PageOrientation == XLPageOrientation.Landscape ? PageOrientationType.Landscape : PageOrientationType.Portrait;
            set => ps.PageOrientation = value == PageOrientationType.Landscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }
    }

    public enum PaperSizeType { PaperA4, PaperA3, PaperA5, PaperLetter, PaperLegal }
    public enum PageOrientationType { Portrait, Landscape }
    public enum LookInType { Values }
    public enum LookAtType { Contains }

    public class FindOptions
    {
        public bool RegexKey { get; set; }
        public LookInType LookInType { get; set; }
        public LookAtType LookAtType { get; set; }
    }

    public class LoadOptions
    {
        public string Password { get; set; }
    }

    public class TxtLoadOptions : LoadOptions
    {
        public Encoding Encoding { get; set; }
    }

    public abstract class SaveOptions
    {
    }

    public class PdfSaveOptions : SaveOptions
    {
        internal int Dpi = 300, Quality = 90;

        public Rendering.PdfCompliance Compliance { get; set; }

        /// <summary>
        /// LibreOffice reduces images to 75, 150, 300, 600 or 1200 dpi: the nearest at or below.
        /// </summary>
        public void SetImageResample(int desiredPpi, int jpegQuality)
        {
            // Aspose resamples to the ppi asked; here it is rounded down to a LibreOffice step, so
            // 200 gives 150 and 50 gives 75.
            Dpi = new[] { 1200, 600, 300, 150, 75 }.FirstOrDefault(d => d <= desiredPpi);
            Dpi = Dpi == 0 ? 75 : Dpi;
            Quality = jpegQuality;
        }
    }

    public class TxtSaveOptions : SaveOptions
    {
        public string SeparatorString { get; set; }
    }
}

namespace Aspose.Cells.Rendering
{
    public enum PdfCompliance { None, PdfA1b }

    public class ImageOrPrintOptions
    {
    }

    public class SheetRender
    {
        public SheetRender(Worksheet sheet, ImageOrPrintOptions options)
        {
            PageScale = sheet.Cells.PageScale();
        }

        public double PageScale { get; }
    }
}
