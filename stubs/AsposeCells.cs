// Stand-in for Aspose.Cells: declarations only, filled by the survey and spreadsheet work.
using System;
using System.Drawing;
using System.Text;

namespace Aspose.Cells
{
    public enum LoadFormat { CSV }
    public enum SaveFormat { ODS }
    public enum CellValueType { IsNull, IsString, IsNumeric, IsDateTime, IsBool, IsError }
    public enum TextAlignmentType { General, Left, Center, Right }
    public enum BackgroundType { None, Solid }

    public class CellsException : Exception { public CellsException(string message) : base(message) { } }

    public interface LightCellsDataHandler
    {
        bool StartSheet(Worksheet sheet);
        bool StartRow(int rowIndex);
        bool ProcessRow(Row row);
        bool StartCell(int column);
        bool ProcessCell(Cell cell);
    }

    public class LoadOptions
    {
        public LightCellsDataHandler LightCellsDataHandler { get; set; }
        public string Password { get; set; }
    }

    public class TxtLoadOptions : LoadOptions
    {
        public TxtLoadOptions(LoadFormat format) { }
        public char Separator { get; set; }
        public Encoding Encoding { get; set; }
    }

    public class SaveOptions { }
    public class XlsSaveOptions : SaveOptions { public string CachedFileFolder { get; set; } }
    public class TxtSaveOptions : SaveOptions { public char Separator { get; set; } }

    public class Workbook
    {
        public Workbook() { throw new NotImplementedException(); }
        public Workbook(string file, LoadOptions options) { throw new NotImplementedException(); }
        public WorksheetCollection Worksheets { get; }
        public WorkbookSettings Settings { get; }
        public void AcceptAllRevisions() { throw new NotImplementedException(); }
        public void Save(string file, SaveOptions options) { throw new NotImplementedException(); }
        public void Save(string file, SaveFormat format) { throw new NotImplementedException(); }
    }

    public class WorkbookSettings { public bool CheckExcelRestriction { get; set; } }

    public class WorksheetCollection
    {
        public int Count { get { throw new NotImplementedException(); } }
        public int Add() { throw new NotImplementedException(); }
        public Worksheet this[int index] { get { throw new NotImplementedException(); } }
    }

    public class Worksheet
    {
        public string Name { get; set; }
        public Cells Cells { get; }
        public void AutoFitColumns() { throw new NotImplementedException(); }
    }

    public class Row { }

    public class Cells
    {
        public Cell this[int row, int column] { get { throw new NotImplementedException(); } }
        public void InsertRow(int rowIndex) { throw new NotImplementedException(); }
        public void InsertColumn(int columnIndex) { throw new NotImplementedException(); }
        public void InsertColumns(int columnIndex, int totalColumns) { throw new NotImplementedException(); }
        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns) { throw new NotImplementedException(); }
    }

    public class Cell
    {
        public CellValueType Type { get; }
        public string StringValue { get; }
        public DateTime DateTimeValue { get; }
        public bool IsFormula { get; }
        public int Column { get; }
        public void PutValue(string value) { throw new NotImplementedException(); }
        public void PutValue(DateTime value) { throw new NotImplementedException(); }
        public void PutValue(int value) { throw new NotImplementedException(); }
        public void PutValue(float value) { throw new NotImplementedException(); }
        public void SetStyle(Style style) { throw new NotImplementedException(); }
    }

    public class Style
    {
        public int Number { get; set; }
        public Font Font { get; } = new Font();
        public TextAlignmentType HorizontalAlignment { get; set; }
        public Color ForegroundColor { get; set; }
        public BackgroundType Pattern { get; set; }
    }

    public class Font
    {
        public bool IsItalic { get; set; }
        public bool IsBold { get; set; }
        public Color Color { get; set; }
    }
}
