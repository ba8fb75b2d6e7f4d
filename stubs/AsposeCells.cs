// Stand-in for Aspose.Cells: an in-memory workbook of sheets, cells, styles and merges. Reads CSV (TxtLoadOptions),
// XLS and XLSX through NPOI (also RC4-encrypted XLS, with LoadOptions.Password) and ODS (with the password also an
// encrypted XLSX or ODS, through Decryption.cs), handing the cells to a
// LightCellsDataHandler where one is set. Writes XLS through NPOI (values, number formats, fonts, alignment, fills,
// merges, fitted widths), the first sheet as separated text, and ODS (sheet names, values, merges and the cells' bold,
// italic, colours and alignment as automatic styles).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using NPOI.HSSF.Record.Crypto;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells
{
    /// <summary>
    /// Only CSV and ODS exist here; Aspose.Cells defines many more load and save formats.
    /// </summary>
    public enum LoadFormat { CSV }
    public enum SaveFormat { ODS }
    public enum CellValueType { IsNull, IsString, IsNumeric, IsDateTime, IsBool, IsError }
    // In the order of NPOI's HorizontalAlignment, which the XLS writer casts to.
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
        /// <summary>
        /// The format is ignored and every TxtLoadOptions is read as CSV. In Aspose.Cells, this
        /// argument chooses among text formats such as tab-delimited.
        /// </summary>
        public TxtLoadOptions(LoadFormat format) { }
        public char Separator { get; set; }
        public Encoding Encoding { get; set; }
    }

    public class SaveOptions { }
    /// <summary>
    /// CachedFileFolder is never read here; Aspose.Cells uses it as a folder for temporary data
    /// while saving.
    /// </summary>
    public class XlsSaveOptions : SaveOptions { public string CachedFileFolder { get; set; } }
    public class TxtSaveOptions : SaveOptions { public char Separator { get; set; } }

    public class Workbook
    {
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const string NeedPassword = "Please provide password for the Workbook file.";
        static readonly XNamespace O = "urn:oasis:names:tc:opendocument:xmlns:office:1.0",
            T = "urn:oasis:names:tc:opendocument:xmlns:table:1.0", X = "urn:oasis:names:tc:opendocument:xmlns:text:1.0",
            S = "urn:oasis:names:tc:opendocument:xmlns:style:1.0", F = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";

        public Workbook() { Worksheets.Add(); }

        public Workbook(string file, LoadOptions options)
        {
            try
            {
                if (options is TxtLoadOptions) ReadCsv(file, (TxtLoadOptions)options);
                else if (Path.GetExtension(file).Equals(".ods", StringComparison.OrdinalIgnoreCase)) ReadOds(Open(file, options?.Password));
                else ReadNpoi(Open(file, options?.Password), options?.Password);
            }
            catch (Exception e) when (!(e is CellsException)) { throw new CellsException(e.Message); }
            LightCellsDataHandler h = options?.LightCellsDataHandler;
            if (h == null) return;
            // Once read, each sheet, row and cell in order; what the handler declines is skipped and not kept.
            foreach (Worksheet sheet in Worksheets.List)
            {
                var kept = new SortedList<int, SortedList<int, Cell>>();
                if (h.StartSheet(sheet))
                    foreach (var r in sheet.Cells.Rows.Where(r => h.StartRow(r.Key) && h.ProcessRow(new Row())))
                    {
                        var row = new SortedList<int, Cell>();
                        foreach (Cell c in r.Value.Values.Where(c => h.StartCell(c.Column) && h.ProcessCell(c))) row.Add(c.Column, c);
                        if (row.Count > 0) kept.Add(r.Key, row);
                    }
                sheet.Cells.Rows = kept;
            }
        }

        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
        public WorkbookSettings Settings { get; } = new WorkbookSettings();

        // No tracked changes are read, so there are no revisions to accept.
        public void AcceptAllRevisions() { }

        public void Save(string file, SaveOptions options)
        {
            if (options is TxtSaveOptions) SaveText(file, ((TxtSaveOptions)options).Separator);
            else SaveXls(file);
        }

        public void Save(string file, SaveFormat format) { SaveOds(file); }

        Cells AddSheet(string name) { Worksheet sheet = Worksheets[Worksheets.Add()]; sheet.Name = name; return sheet.Cells; }

        /// <summary>Quoted fields may hold separators, newlines and doubled quotes; a field that reads as an invariant
        /// number is numeric; an empty field gives no cell, so an empty line gives no row.</summary>
        void ReadCsv(string file, TxtLoadOptions options)
        {
            Cells cells = AddSheet("Sheet1");
            char separator = options.Separator == '\0' ? ',' : options.Separator;
            string text;
            using (var reader = new StreamReader(file, options.Encoding ?? Encoding.UTF8, true)) text = reader.ReadToEnd();
            var field = new StringBuilder();
            int row = 0, column = 0;
            bool quoted = false, inQuotes = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char ch = i == text.Length ? '\n' : text[i];
                if (inQuotes && i < text.Length)
                {
                    if (ch != '"') field.Append(ch);
                    else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                    else inQuotes = false;
                }
                else if (ch == '"' && field.Length == 0 && !quoted) inQuotes = quoted = true;
                else if (ch != separator && ch != '\n' && ch != '\r') field.Append(ch);
                else
                {
                    double number;
                    string value = field.ToString();
                    if (double.TryParse(value, NumberStyles.Float, Inv, out number) && Math.Abs(number) <= double.MaxValue) cells[row, column].Set(number);
                    else if (value.Length > 0) cells[row, column].Set(value);
                    field.Clear();
                    quoted = inQuotes = false;
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    column = ch == separator ? column + 1 : 0;
                    if (ch != separator) row++;
                }
            }
        }

        /// <summary>Cells by office:value-type; repeated rows and cells are repeated where they hold something.</summary>
        void ReadOds(byte[] data)
        {
            XDocument content;
            using (var zip = new ZipArchive(new MemoryStream(data))) content = Words.WordsReader.Part(zip, "content.xml");
            foreach (XElement table in content.Descendants(T + "table"))
            {
                Cells cells = AddSheet((string)table.Attribute(T + "name"));
                int row = 0;
                foreach (XElement tableRow in table.Descendants(T + "table-row"))
                {
                    var found = new List<Cell>();
                    int column = 0;
                    foreach (XElement e in tableRow.Elements().Where(e => e.Name == T + "table-cell" || e.Name == T + "covered-table-cell"))
                    {
                        int repeat = (int?)e.Attribute(T + "number-columns-repeated") ?? 1;
                        string type = (string)e.Attribute(O + "value-type"), text = string.Join("\n", e.Elements(X + "p").Select(Text));
                        for (int i = 0; i < repeat && (type != null || text.Length > 0); i++)
                            found.Add(new Cell(column + i) { IsFormula = e.Attribute(T + "formula") != null }.Set(
                                type == "float" || type == "percentage" || type == "currency" ? double.Parse((string)e.Attribute(O + "value"), Inv)
                                : type == "date" ? DateTime.Parse((string)e.Attribute(O + "date-value"), Inv)
                                : (object)((string)e.Attribute(O + "string-value") ?? text)));
                        column += repeat;
                    }
                    int rows = (int?)tableRow.Attribute(T + "number-rows-repeated") ?? 1;
                    for (int i = 0; i < rows && found.Count > 0; i++)
                        foreach (Cell cell in found) cells[row + i, cell.Column].Set(cell.Value).IsFormula = cell.IsFormula;
                    row += rows;
                }
            }
        }

        static string Text(XElement element)
        {
            return string.Concat(element.Nodes().Select(n => !(n is XElement e) ? (n as XText)?.Value : e.Name == X + "s" ? new string(' ', (int?)e.Attribute(X + "c") ?? 1)
                : e.Name == X + "tab" ? "\t" : e.Name == X + "line-break" ? "\n" : e.Name == O + "annotation" ? "" : Text(e)));
        }

        /// <summary>The file's bytes, decrypted where it is an encrypted XLSX or ODS.</summary>
        static byte[] Open(string file, string password)
        {
            try { return Decryption.Open(File.ReadAllBytes(file), password); }
            catch (Words.IncorrectPasswordException) { throw new CellsException(password == null ? NeedPassword : "Invalid password."); }
        }

        void ReadNpoi(byte[] data, string password)
        {
            IWorkbook book = OpenNpoi(data, password);
            for (int s = 0; s < book.NumberOfSheets; s++)
            {
                Cells cells = AddSheet(book.GetSheetName(s));
                foreach (IRow row in book.GetSheetAt(s))
                    foreach (ICell c in row)
                    {
                        CellType type = c.CellType == CellType.Formula ? c.CachedFormulaResultType : c.CellType;
                        object value = type == CellType.String ? c.StringCellValue : type == CellType.Boolean ? c.BooleanCellValue
                            : type == CellType.Error ? FormulaError.ForInt(c.ErrorCellValue).String : type != CellType.Numeric ? null
                            : DateUtil.IsCellDateFormatted(c) ? (object)c.DateCellValue.Value : c.NumericCellValue;
                        if (value != null) cells[row.RowNum, c.ColumnIndex].Set(value, type == CellType.Error).IsFormula = c.CellType == CellType.Formula;
                    }
            }
        }

        static int U16(byte[] b, int i) { return b[i] | b[i + 1] << 8; }

        /// <summary>NPOI reads no encrypted XLS: a FILEPASS record after the first BOF is dealt with here.</summary>
        static IWorkbook OpenNpoi(byte[] data, string password)
        {
            if (data.Length > 8 && BitConverter.ToUInt64(data, 0) == 0xE11AB1A1E011CFD0)
            {
                var ole = new POIFSFileSystem(new MemoryStream(data));
                byte[] b = ole.Root.HasEntry("Workbook") ? NPOI.Util.IOUtils.ToByteArray(ole.CreateDocumentInputStream("Workbook")) : new byte[4];
                int p = 4 + U16(b, 2);
                if (b.Length > p + 4 && U16(b, p) == 0x2F)
                {
                    var plain = new POIFSFileSystem();
                    plain.CreateDocument(new MemoryStream(Decrypt(b, p, password)), "Workbook");
                    return new HSSFWorkbook(plain);
                }
            }
            return WorkbookFactory.Create(new MemoryStream(data), password, true);
        }

        /// <summary>RC4 as in MS-XLS 2.2.10: checks the password, XORs each record's data with the key stream at its
        /// offset, leaving what is never encrypted, and drops the FILEPASS record.</summary>
        static byte[] Decrypt(byte[] b, int p, string password)
        {
            if (password == null) throw new CellsException(NeedPassword);
            if (U16(b, p + 4) != 1 || U16(b, p + 6) != 1) throw new CellsException("This encryption of the workbook is not supported.");
            Biff8EncryptionKey key = Biff8EncryptionKey.Create(password, b.Skip(p + 10).Take(16).ToArray());
            if (!key.Validate(b.Skip(p + 26).Take(16).ToArray(), b.Skip(p + 42).Take(16).ToArray())) throw new CellsException("Invalid password.");
            int start = p + 4 + U16(b, p + 2);
            var rc4 = new Biff8RC4(start, key);
            for (int q = start; q + 4 <= b.Length; q += 4 + U16(b, q + 2))
            {
                int sid = U16(b, q), length = Math.Min(U16(b, q + 2), b.Length - q - 4);
                int plain = new[] { 0x809, 0x2F, 0x194, 0x195, 0xE1, 0x196, 0x138 }.Contains(sid) ? length : sid == 0x85 ? 4 : 0;
                rc4.Xor(new byte[4 + plain], 0, 4 + plain);
                rc4.Xor(b, q + 4 + plain, length - plain);
            }
            return b.Take(p).Concat(b.Skip(start)).ToArray();
        }

        void SaveXls(string file)
        {
            var book = new HSSFWorkbook();
            var colours = new Dictionary<int, short>();
            // Each colour goes into its own palette slot, from the last one down, while there are slots.
            Func<Color, short> colour = c =>
            {
                short index;
                if (colours.TryGetValue(c.ToArgb(), out index)) return index;
                if (colours.Count > 0x3F - 8) return book.GetCustomPalette().FindSimilarColor(c.R, c.G, c.B).Indexed;
                book.GetCustomPalette().SetColorAtIndex(index = (short)(0x3F - colours.Count), c.R, c.G, c.B);
                return colours[c.ToArgb()] = index;
            };
            Func<Style, ICellStyle> styleOf = Once(s =>
            {
                ICellStyle style = book.CreateCellStyle();
                style.DataFormat = (short)s.Number;
                style.Alignment = (HorizontalAlignment)s.HorizontalAlignment;
                if (s.Pattern == BackgroundType.Solid)
                {
                    style.FillForegroundColor = colour(s.ForegroundColor);
                    style.FillPattern = FillPattern.SolidForeground;
                }
                IFont font = book.CreateFont();
                font.IsBold = s.Font.IsBold;
                font.IsItalic = s.Font.IsItalic;
                if (!s.Font.Color.IsEmpty) font.Color = colour(s.Font.Color);
                style.SetFont(font);
                return style;
            });
            foreach (Worksheet sheet in Worksheets.List)
            {
                ISheet target = book.CreateSheet(sheet.Name);
                foreach (var r in sheet.Cells.Rows)
                {
                    IRow row = target.CreateRow(r.Key);
                    foreach (Cell c in r.Value.Values)
                    {
                        ICell cell = row.CreateCell(c.Column);
                        if (c.Value is string) cell.SetCellValue((string)c.Value);
                        else if (c.Value is bool) cell.SetCellValue((bool)c.Value);
                        else if (c.Value != null) cell.SetCellValue(c.Value is double ? (double)c.Value : DateUtil.GetExcelDate(c.DateTimeValue));
                        Style s = c.Style ?? new Style();
                        // A date without a number format gets one, so that it reads back as a date.
                        if (c.Value is DateTime && s.Number == 0) (s = s.Copy()).Number = c.DateTimeValue.TimeOfDay.Ticks == 0 ? 14 : 22;
                        if (c.Style == null && s.Number == 0) continue;
                        cell.CellStyle = styleOf(s);
                    }
                }
                foreach (int[] m in sheet.Cells.Spans)
                    target.AddMergedRegion(new CellRangeAddress(m[0], m[0] + m[2] - 1, m[1], m[1] + m[3] - 1));
                foreach (var width in sheet.Widths) target.SetColumnWidth(width.Key, width.Value);
            }
            using (var stream = File.Create(file)) book.Write(stream);
        }

        /// <summary>What make gives for each distinct style (by its key), made once.</summary>
        static Func<Style, TResult> Once<TResult>(Func<Style, TResult> make)
        {
            var made = new Dictionary<string, TResult>();
            return s => { TResult result; if (!made.TryGetValue(s.Key, out result)) made.Add(s.Key, result = make(s)); return result; };
        }

        /// <summary>The first worksheet, every row as wide as the widest.</summary>
        void SaveText(string file, char separator)
        {
            if (separator == '\0') separator = ',';
            Cells cells = Worksheets[0].Cells;
            var text = new StringBuilder();
            for (int r = 0; r < cells.Height; r++)
                text.Append(string.Join(separator.ToString(), Enumerable.Range(0, cells.Width).Select(c => cells.Find(r, c)?.StringValue ?? "")
                    .Select(v => v.IndexOfAny(new[] { separator, '"', '\n', '\r' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\""))).Append("\r\n");
            File.WriteAllText(file, text.ToString(), new UTF8Encoding(false));
        }

        /// <summary>A merge's first cell spans it and covers the cells after it; a style with bold, italic, colours or
        /// alignment becomes an automatic cell style.</summary>
        void SaveOds(string file)
        {
            var body = new XElement(O + "spreadsheet");
            var styles = new XElement(O + "automatic-styles");
            Func<Color, string> hex = c => "#" + (c.ToArgb() & 0xFFFFFF).ToString("x6");
            Func<Style, XAttribute> styleOf = Once(s =>
            {
                string name = "ce" + (styles.Elements().Count() + 1);
                var style = new XElement(S + "style", new XAttribute(S + "name", name), new XAttribute(S + "family", "table-cell"),
                    new XElement(S + "table-cell-properties", s.Pattern == BackgroundType.Solid ? new XAttribute(F + "background-color", hex(s.ForegroundColor)) : null),
                    new XElement(S + "paragraph-properties", s.HorizontalAlignment == TextAlignmentType.General ? null
                        : new XAttribute(F + "text-align", new[] { "", "start", "center", "end" }[(int)s.HorizontalAlignment])),
                    new XElement(S + "text-properties", s.Font.IsBold ? new XAttribute(F + "font-weight", "bold") : null,
                        s.Font.IsItalic ? new XAttribute(F + "font-style", "italic") : null, s.Font.Color.IsEmpty ? null : new XAttribute(F + "color", hex(s.Font.Color))));
                if (!style.Elements().Any(e => e.HasAttributes)) return null;
                styles.Add(style);
                return new XAttribute(T + "style-name", name);
            });
            foreach (Worksheet sheet in Worksheets.List)
            {
                Cells cells = sheet.Cells;
                List<int[]> spans = cells.Spans.ToList();
                int height = spans.Select(m => m[0] + m[2]).Concat(new[] { 1, cells.Height }).Max(), width = spans.Select(m => m[1] + m[3]).Concat(new[] { 1, cells.Width }).Max();
                var table = new XElement(T + "table", new XAttribute(T + "name", sheet.Name),
                    new XElement(T + "table-column", new XAttribute(T + "number-columns-repeated", width)));
                for (int r = 0; r < height; r++)
                    table.Add(new XElement(T + "table-row", Enumerable.Range(0, width).Select(column =>
                    {
                        Cell c = cells.Find(r, column);
                        int[] m = spans.FirstOrDefault(s => r >= s[0] && r < s[0] + s[2] && column >= s[1] && column < s[1] + s[3]);
                        bool first = m != null && m[0] == r && m[1] == column;
                        return new XElement(m == null || first ? T + "table-cell" : T + "covered-table-cell", c?.Style == null ? null : styleOf(c.Style),
                            first ? new[] { new XAttribute(T + "number-columns-spanned", m[3]), new XAttribute(T + "number-rows-spanned", m[2]) } : null,
                            c?.Value == null ? null : new object[] {
                            new XAttribute(O + "value-type", c.Value is double ? "float" : c.Value is DateTime ? "date" : "string"),
                            c.Value is double ? new XAttribute(O + "value", ((double)c.Value).ToString("R", Inv)) : null,
                            c.Value is DateTime ? new XAttribute(O + "date-value", c.DateTimeValue.ToString("s", Inv)) : null,
                            c.StringValue.Split('\n').Select(line => new XElement(X + "p", line)) });
                    })));
                body.Add(table);
            }
            const string type = "application/vnd.oasis.opendocument.spreadsheet";
            Words.WordsWriter.WriteZip(file, "mimetype", type,
                "META-INF/manifest.xml", "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\">\n"
                    + " <manifest:file-entry manifest:full-path=\"/\" manifest:version=\"1.2\" manifest:media-type=\"" + type + "\"/>\n"
                    + " <manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/>\n</manifest:manifest>\n",
                "content.xml", new XElement(O + "document-content", new XAttribute(XNamespace.Xmlns + "office", O), new XAttribute(XNamespace.Xmlns + "table", T),
                    new XAttribute(XNamespace.Xmlns + "text", X), new XAttribute(XNamespace.Xmlns + "style", S), new XAttribute(XNamespace.Xmlns + "fo", F),
                    new XAttribute(O + "version", "1.2"), styles, new XElement(O + "body", body)).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        }
    }

    /// <summary>
    /// CheckExcelRestriction is stored but never read. Aspose.Cells uses it to decide whether
    /// Excel's limits are enforced when cells are changed.
    /// </summary>
    public class WorkbookSettings { public bool CheckExcelRestriction { get; set; } }

    public class WorksheetCollection
    {
        internal readonly List<Worksheet> List = new List<Worksheet>();
        public int Count { get { return List.Count; } }

        public int Add() { List.Add(new Worksheet { Name = "Sheet" + (List.Count + 1) }); return List.Count - 1; }

        public Worksheet this[int index] { get { return List[index]; } }
    }

    public class Worksheet
    {
        internal readonly Dictionary<int, int> Widths = new Dictionary<int, int>();
        public string Name { get; set; }
        public Cells Cells { get; } = new Cells();

        /// <summary>Each column with cells gets the width of its longest text line plus two, in 1/256 characters.</summary>
        public void AutoFitColumns()
        {
            // Widths come from character counts only. Aspose.Cells measures the text as it is
            // rendered in the cell's font.
            Widths.Clear();
            foreach (var column in Cells.Rows.Values.SelectMany(r => r.Values).GroupBy(c => c.Column))
                Widths[column.Key] = Math.Min(255, column.Max(c => c.StringValue.Split('\n').Max(line => line.Length)) + 2) * 256;
        }
    }

    public class Row { }

    public class Cells
    {
        internal SortedList<int, SortedList<int, Cell>> Rows = new SortedList<int, SortedList<int, Cell>>();
        // Each merge is { firstRow, firstColumn, totalRows, totalColumns }.
        internal readonly List<int[]> Merges = new List<int[]>();
        // The merges over more than one cell.
        internal IEnumerable<int[]> Spans { get { return Merges.Where(m => m[2] > 0 && m[3] > 0 && m[2] + m[3] > 2); } }
        internal int Height { get { return Rows.Count == 0 ? 0 : Rows.Keys.Last() + 1; } }
        internal int Width { get { return Rows.Values.Select(r => r.Keys.Last() + 1).DefaultIfEmpty().Max(); } }

        public Cell this[int row, int column] { get { return Find(row, column, true); } }

        internal Cell Find(int row, int column, bool create = false)
        {
            SortedList<int, Cell> cells;
            Cell cell = null;
            if (!Rows.TryGetValue(row, out cells) && create) Rows.Add(row, cells = new SortedList<int, Cell>());
            if (cells != null && !cells.TryGetValue(column, out cell) && create) cells.Add(column, cell = new Cell(column));
            return cell;
        }

        public void InsertRow(int rowIndex) { Shift(rowIndex, 1, true); }
        public void InsertColumn(int columnIndex) { Shift(columnIndex, 1, false); }
        public void InsertColumns(int columnIndex, int totalColumns) { Shift(columnIndex, totalColumns, false); }
        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns) { Merges.Add(new[] { firstRow, firstColumn, totalRows, totalColumns }); }

        /// <summary>Cells and merges from the index on move on by the count; a merge across the index stays as it is.</summary>
        void Shift(int index, int count, bool rows)
        {
            foreach (int[] m in Merges.Where(m => m[rows ? 0 : 1] >= index)) m[rows ? 0 : 1] += count;
            if (rows) Move(Rows, index, count);
            else foreach (SortedList<int, Cell> cells in Rows.Values) foreach (Cell c in Move(cells, index, count)) c.Column += count;
        }

        static List<T> Move<T>(SortedList<int, T> list, int index, int count)
        {
            var moved = list.Count == 0 || list.Keys.Last() < index ? new List<KeyValuePair<int, T>>() : list.Where(e => e.Key >= index).ToList();
            foreach (var e in Enumerable.Reverse(moved)) list.Remove(e.Key);
            foreach (var e in moved) list.Add(e.Key + count, e.Value);
            return moved.Select(e => e.Value).ToList();
        }
    }

    public class Cell
    {
        internal object Value;
        internal Style Style;
        bool isError;

        internal Cell(int column) { Column = column; }

        internal Cell Set(object value, bool error = false) { Value = value; isError = error; return this; }

        public CellValueType Type
        {
            get
            {
                return Value == null ? CellValueType.IsNull : isError ? CellValueType.IsError : Value is string ? CellValueType.IsString
                    : Value is double ? CellValueType.IsNumeric : Value is DateTime ? CellValueType.IsDateTime : CellValueType.IsBool;
            }
        }

        /// <summary>Numbers in invariant form, dates as yyyy-MM-dd (and the time where there is one).</summary>
        public string StringValue
        {
            // The style's number format is ignored here. In Aspose.Cells, StringValue gives the
            // value formatted as it is displayed.
            get
            {
                return Value is double ? ((double)Value).ToString(Workbook.Inv)
                    : Value is DateTime ? DateTimeValue.ToString(DateTimeValue.TimeOfDay.Ticks == 0 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Workbook.Inv)
                    : Value is bool ? ((bool)Value ? "TRUE" : "FALSE") : (string)Value ?? "";
            }
        }

        public DateTime DateTimeValue { get { return Value is DateTime ? (DateTime)Value : default(DateTime); } }
        public bool IsFormula { get; internal set; }
        public int Column { get; internal set; }

        // A leading apostrophe marks the value as text and is not part of it, as in a sheet.
        public void PutValue(string value) { Set(value != null && value.StartsWith("'") ? value.Substring(1) : value); }
        public void PutValue(DateTime value) { Set(value); }
        public void PutValue(int value) { Set((double)value); }
        public void PutValue(double value) { Set(value); }
        // Through the shortest text that gives the float back, so 0.1f is stored as 0.1.
        public void PutValue(float value) { Set(double.Parse(value.ToString("R", Workbook.Inv), Workbook.Inv)); }
        public void SetStyle(Style style) { Style = style?.Copy(); }
    }

    public class Style
    {
        public int Number { get; set; }
        public Font Font { get; private set; } = new Font();
        public TextAlignmentType HorizontalAlignment { get; set; }
        public Color ForegroundColor { get; set; }
        public BackgroundType Pattern { get; set; }

        internal Style Copy()
        {
            var copy = (Style)MemberwiseClone();
            copy.Font = new Font { IsItalic = Font.IsItalic, IsBold = Font.IsBold, Color = Font.Color };
            return copy;
        }

        internal string Key { get { return string.Join("|", Number, Font.IsBold, Font.IsItalic, Font.Color.ToArgb(), HorizontalAlignment, ForegroundColor.ToArgb(), Pattern); } }
    }

    public class Font
    {
        public bool IsItalic { get; set; }
        public bool IsBold { get; set; }
        public Color Color { get; set; }
    }
}
