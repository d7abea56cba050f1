// Stands in for Aspose.Cells (a paid licence, not to use): Workbook, Worksheet, Cells, Cell and Hyperlinks as frmSebi
// uses them, reading and writing an .xlsx workbook through ClosedXML.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Workbook
    {
        readonly XLWorkbook book;
        /// <summary>
        /// ClosedXML opens only Open XML workbooks, so an .xls file fails here. Aspose.Cells opens
        /// that older format too.
        /// </summary>
        public Workbook(string file) { book = new XLWorkbook(file); Worksheets = new WorksheetCollection(book); }
        public WorksheetCollection Worksheets { get; private set; }
        public void Save(string file) { book.SaveAs(file); }
    }

    public class WorksheetCollection
    {
        readonly XLWorkbook book;
        internal WorksheetCollection(XLWorkbook book) { this.book = book; }
        public Worksheet this[int index] { get { return new Worksheet(book.Worksheet(index + 1)); } }
    }

    public class Worksheet
    {
        readonly IXLWorksheet sheet;
        internal Worksheet(IXLWorksheet sheet) { this.sheet = sheet; Cells = new Cells(sheet); Hyperlinks = new HyperlinkCollection(sheet); }
        public Cells Cells { get; private set; }
        public HyperlinkCollection Hyperlinks { get; private set; }

        // Replaces oldString by newString in every text cell; gives the number of cells changed.
        public int Replace(string oldString, string newString)
        {
            int n = 0;
            foreach (var c in sheet.CellsUsed(XLCellsUsedOptions.Contents).Where(c => c.DataType == XLDataType.Text))
            {
                string s = c.GetText();
                if (s.Contains(oldString)) { c.Value = s.Replace(oldString, newString); n++; }
            }
            return n;
        }
    }

    public class Cells
    {
        readonly IXLWorksheet sheet;
        internal Cells(IXLWorksheet sheet) { this.sheet = sheet; }
        // The 0-based index of the last row holding a value; -1 for an empty sheet.
        public int MaxRow { get { var r = sheet.LastRowUsed(XLCellsUsedOptions.Contents); return r == null ? -1 : r.RowNumber() - 1; } }
        public Cell this[int row, int column] { get { return new Cell(sheet.Cell(row + 1, column + 1)); } }
    }

    public class Cell
    {
        readonly IXLCell cell;
        internal Cell(IXLCell cell) { this.cell = cell; }
        // null, string, double, bool, DateTime or TimeSpan.
        public object Value
        {
            get
            {
                var v = cell.Value;
                switch (v.Type)
                {
                    case XLDataType.Blank: return null;
                    case XLDataType.Boolean: return v.GetBoolean();
                    case XLDataType.Number: return v.GetNumber();
                    case XLDataType.DateTime: return v.GetDateTime();
                    case XLDataType.TimeSpan: return v.GetTimeSpan();
                    default: return v.ToString();
                }
            }
        }
    }

    public class HyperlinkCollection
    {
        readonly IXLCell[] cells;
        internal HyperlinkCollection(IXLWorksheet sheet)
        {
            cells = sheet.CellsUsed(XLCellsUsedOptions.All).Where(c => c.HasHyperlink)
                .OrderBy(c => c.Address.RowNumber).ThenBy(c => c.Address.ColumnNumber).ToArray();
        }
        public int Count { get { return cells.Length; } }
        public Hyperlink this[int index] { get { return new Hyperlink(cells[index]); } }
    }

    public class Hyperlink
    {
        readonly IXLCell cell;
        internal Hyperlink(IXLCell cell) { this.cell = cell; }
        // The text the linked cell shows.
        public string TextToDisplay { get { return cell.GetFormattedString(); } }
        // The linked cell (0-based row).
        public CellArea Area { get { return new CellArea { StartRow = cell.Address.RowNumber - 1 }; } }
    }

    public struct CellArea
    {
        public int StartRow;
    }
}
