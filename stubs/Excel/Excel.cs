// Stand-in for Microsoft.Office.Interop.Excel: an Excel "application" without a window whose workbooks,
// sheets and ranges are ClosedXML objects, so saving writes a real .xlsx file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCellType { xlCellTypeLastCell = 11 }

    public interface Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public class ApplicationClass : Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();
        public void Quit() => Workbooks.Close();
    }

    public class Workbooks : IEnumerable<Workbook>
    {
        readonly List<Workbook> open = new List<Workbook>();
        public Workbook Add() { var w = new Workbook(this, new XLWorkbook(), null); w.Book.AddWorksheet("Sheet1"); open.Add(w); return w; }
        public Workbook Open(string path) { var w = new Workbook(this, new XLWorkbook(path), path); open.Add(w); return w; }
        /// <summary>Closes every workbook without saving, as Excel does with alerts off.</summary>
        public void Close() => open.Clear();
        internal void Remove(Workbook w) => open.Remove(w);
        public IEnumerator<Workbook> GetEnumerator() => open.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Workbook
    {
        readonly Workbooks owner;
        string path;
        internal Workbook(Workbooks owner, XLWorkbook book, string path) { this.owner = owner; Book = book; this.path = path; Sheets = new Sheets(this); }
        internal XLWorkbook Book { get; }
        public Sheets Sheets { get; }
        public void SaveAs(object fileName) { path = (string)fileName; Book.SaveAs(path); }
        public void Save() => Book.SaveAs(path);
        public void Close(object saveChanges)
        {
            if (saveChanges is bool b && b) Save();
            owner.Remove(this);
        }
    }

    public class Sheets : IEnumerable
    {
        readonly Workbook book;
        internal Sheets(Workbook b) { book = b; }
        public int Count => book.Book.Worksheets.Count;
        /// <summary>Adds a sheet at the end; with a template file (Type) the sheet is a copy of the template's first sheet.</summary>
        public object Add(object before, object after, object count, object type)
        {
            string name = "Sheet" + (Count + 1);
            while (book.Book.Worksheets.Contains(name)) name += "_";
            if (type is string template && template.Length > 0)
            {
                using (var t = new XLWorkbook(template))
                    return new Worksheet(t.Worksheet(1).CopyTo(book.Book, name));
            }
            return new Worksheet(book.Book.AddWorksheet(name));
        }
        public IEnumerator GetEnumerator() => book.Book.Worksheets.Select(w => new Worksheet(w)).ToList().GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly IXLWorksheet Sheet;
        internal Worksheet(IXLWorksheet s) { Sheet = s; Cells = new Range(s, null); }
        public string Name { get => Sheet.Name; set => Sheet.Name = value; }
        public Range Cells { get; }
        /// <summary>As in Excel, a workbook keeps at least one sheet.</summary>
        public void Delete() { if (Sheet.Workbook.Worksheets.Count == 1) throw new System.Runtime.InteropServices.COMException("A workbook must contain at least one visible worksheet."); Sheet.Delete(); }
        public RangeIndexer Range => new RangeIndexer(this);
    }

    public class RangeIndexer
    {
        readonly Worksheet ws;
        internal RangeIndexer(Worksheet w) { ws = w; }
        public Range this[object cell1, object cell2]
        {
            get
            {
                string A(object c) => c is Range r ? r.Cell.Address.ToString() : (string)c;
                return new Range(ws.Sheet, ws.Sheet.Range(A(cell1) + ":" + A(cell2)));
            }
        }
    }

    public class Font
    {
        readonly IXLStyle style;
        internal Font(IXLStyle s) { style = s; }
        public object Name { get => style.Font.FontName; set => style.Font.FontName = (string)value; }
        public object Size { get => style.Font.FontSize; set => style.Font.FontSize = Convert.ToDouble(value); }
    }

    /// <summary>A cell range; the sheet's Cells range is indexed by row and column, both from 1.</summary>
    public class Range
    {
        readonly IXLWorksheet sheet;
        readonly IXLRange range;
        internal Range(IXLWorksheet s, IXLRange r) { sheet = s; range = r; }
        internal IXLCell Cell => range.FirstCell();
        public object this[object row, object column]
        {
            get => new Range(sheet, sheet.Cell(Convert.ToInt32(row), Convert.ToInt32(column)).AsRange());
            set => sheet.Cell(Convert.ToInt32(row), Convert.ToInt32(column)).Value = value?.ToString();
        }
        public object Value { get => Cell.GetString(); set => Cell.Value = value?.ToString(); }
        public object NumberFormat { get => range.Style.NumberFormat.Format; set => range.Style.NumberFormat.Format = (string)value; }
        public Font Font => new Font(range.Style);
        public int Row => range.RangeAddress.FirstAddress.RowNumber;
        public int Column => range.RangeAddress.FirstAddress.ColumnNumber;
        public object ClearContents() { range.Clear(XLClearOptions.Contents); return true; }
        public Range EntireColumn => this;
        public object AutoFit() { foreach (var c in range.Columns()) sheet.Column(c.ColumnNumber()).Width = Math.Max(8.43, c.Cells().Select(x => x.GetString().Length).DefaultIfEmpty(0).Max() + 2); return true; }
        public Range SpecialCells(XlCellType type)
        {
            var last = sheet.LastCellUsed();
            return new Range(sheet, (last ?? sheet.Cell(1, 1)).AsRange());
        }
    }
}
