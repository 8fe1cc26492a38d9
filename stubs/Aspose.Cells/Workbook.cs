// Stand-in for Aspose.Cells, declared so that the project builds; the spreadsheet issue hands its
// work on to ClosedXML and LibreOffice.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Aspose.Cells
{
    public class Workbook : IDisposable
    {
        internal const string Issue = "Spreadsheets: Excel to PDF per sheet, Excel and CSV to text, ExcelAnalyzer";

        public Workbook(string file) { throw new NotImplementedException(Issue); }
        public Workbook(string file, LoadOptions options) { throw new NotImplementedException(Issue); }

        public WorksheetCollection Worksheets { get; }

        public void Save(string file, SaveOptions options) { throw new NotImplementedException(Issue); }
        public void Dispose() { }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        public int Count => throw new NotImplementedException(Workbook.Issue);
        public Worksheet this[int index] => throw new NotImplementedException(Workbook.Issue);
        public int ActiveSheetIndex { get; set; }

        public IEnumerator<Worksheet> GetEnumerator() { throw new NotImplementedException(Workbook.Issue); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Worksheet
    {
        public string Name { get; }
        public bool IsVisible { get; set; }
        public Cells Cells { get; }
        public Shapes Shapes { get; }
        public PageSetup PageSetup { get; }

        public void SetVisible(bool isVisible, bool ignoreError) { throw new NotImplementedException(Workbook.Issue); }
        public void AutoFitColumns() { throw new NotImplementedException(Workbook.Issue); }
    }

    public class Cells
    {
        public int MaxDataRow => throw new NotImplementedException(Workbook.Issue);
        public Range MaxDisplayRange => throw new NotImplementedException(Workbook.Issue);

        public void DeleteBlankColumns() { throw new NotImplementedException(Workbook.Issue); }
        public Cell Find(object what, Cell previousCell, FindOptions findOptions) { throw new NotImplementedException(Workbook.Issue); }
    }

    public class Range : IEnumerable
    {
        public IEnumerator GetEnumerator() { throw new NotImplementedException(Workbook.Issue); }
    }

    public class Cell
    {
    }

    public class Shapes
    {
        public int Count { get; }
    }

    public class PageSetup
    {
        public int FitToPagesWide { get; set; }
        public int FitToPagesTall { get; set; }
        public PaperSizeType PaperSize { get; set; }
        public PageOrientationType Orientation { get; set; }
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
        public Rendering.PdfCompliance Compliance { get; set; }

        public void SetImageResample(int desiredPpi, int jpegQuality) { }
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
        public SheetRender(Worksheet sheet, ImageOrPrintOptions options) { throw new NotImplementedException(Workbook.Issue); }

        public double PageScale { get; }
    }
}
