/*
 * Writes tagged report XML to a temp file and exports it through Main with the writeExcel,
 * writeOpenOffice or writeCVS option. The output is read back with NPOI's HSSF, as ODF
 * content.xml, or as CSV lines. The shared Report holds two sheets with the same name, typed
 * cells, spans and styling, and several tests check different sides of one export.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace GarsaNo.Tests
{
    public class SpreadsheetTests
    {
        /// <summary>
        /// Row 3 gives a two-column span at A3, so A3:B3, and a two-row span at C3, so C3:C4. The
        /// empty cols are the cells those spans cover. The percentage 25 is stored as 0.25.
        /// </summary>
        const string Report = "<report><sheet name=\"Name\">"
            + "<row><col><bold/><textcolor>#C00000</textcolor><backgroundcolor>#FFFF00</backgroundcolor><center/>Title</col><col type=\"integer\">42</col><col type=\"float\">2.5</col></row>"
            + "<row><col type=\"date\">2020-05-01</col><col type=\"currency\">12345678.91</col><col type=\"percentage\">25</col></row>"
            + "<row><col><xspan>2</xspan>wide</col><col></col><col><yspan>2</yspan>tall</col></row>"
            + "<row><col>a</col><col>b</col><col></col></row></sheet>"
            + "<sheet name=\"Name\"><row><col>second</col></row></sheet></report>";

        /// <summary>Exports the tagged XML with the option naming the output; returns what was printed.</summary>
        static string Export(string xml, string option, string output, params string[] more)
        {
            // Each export gets a fresh folder, so the run's work folder is the only one created in
            // it.
            string temp = Run.Folder(), source = Path.Combine(temp, "report.xml");
            File.WriteAllText(source, xml);
            return Run.Main(new[] { source, temp, option + "='" + output + "'" }.Concat(more).ToArray());
        }

        [Fact]
        public void ExcelKeepsValuesSheetsMergesAndStyle()
        {
            string output = Path.Combine(Run.Folder(), "out.xls");
            Assert.Contains(": return: 0", Export(Report, "writeExcel", output));
            HSSFWorkbook book;
            using (var file = File.OpenRead(output)) book = new HSSFWorkbook(file);
            ISheet sheet = book.GetSheetAt(0);
            Func<int, int, ICell> cell = (row, column) => sheet.GetRow(row).GetCell(column);

            // The second sheet with the same name is renamed with the suffix 2.
            Assert.Equal(new[] { "Name", "Name2" }, new[] { sheet.SheetName, book.GetSheetName(1) });
            Assert.Equal(new[] { "Title", "wide", "tall", "a", "b" }, new[] { cell(0, 0), cell(2, 0), cell(2, 2), cell(3, 0), cell(3, 1) }.Select(c => c.StringCellValue));
            Assert.Equal(new[] { 42, 2.5, 12345678.91, 0.25 }, new[] { cell(0, 1), cell(0, 2), cell(1, 1), cell(1, 2) }.Select(c => c.NumericCellValue));
            // Number formats by type: integer "0", float and currency "#,##0.00", percentage "0%".
            Assert.Equal(new[] { "0", "#,##0.00", "0%" }, new[] { cell(0, 1), cell(0, 2), cell(1, 2) }.Select(c => c.CellStyle.GetDataFormatString()));
            Assert.True(DateUtil.IsCellDateFormatted(cell(1, 0)));
            Assert.Equal(new DateTime(2020, 5, 1), cell(1, 0).DateCellValue);
            Assert.Equal(new[] { "A3:B3", "C3:C4" }, sheet.MergedRegions.Select(r => r.FormatAsString()));
            Assert.Equal("second", book.GetSheetAt(1).GetRow(0).GetCell(0).StringCellValue);

            ICellStyle style = cell(0, 0).CellStyle;
            IFont font = style.GetFont(book);
            Assert.True(font.IsBold && !font.IsItalic && !cell(0, 1).CellStyle.GetFont(book).IsBold);
            // Hex colours go through the custom palette: #C00000 is 192,0,0 and #FFFF00 is
            // 255,255,0.
            Assert.Equal(new byte[] { 192, 0, 0 }, book.GetCustomPalette().GetColor(font.Color).GetTriplet());
            Assert.Equal(new byte[] { 255, 255, 0 }, book.GetCustomPalette().GetColor(style.FillForegroundColor).GetTriplet());
            Assert.Equal(FillPattern.SolidForeground, style.FillPattern);
            Assert.Equal(HorizontalAlignment.Center, style.Alignment);
        }

        [Fact]
        public void OpenOfficeKeepsSheetsAndValues()
        {
            string output = Path.Combine(Run.Folder(), "out.ods");
            Export(Report, "writeOpenOffice", output);
            XNamespace office = "urn:oasis:names:tc:opendocument:xmlns:office:1.0", table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
            using (var zip = new ZipArchive(File.OpenRead(output)))
            {
                // The mimetype entry has to come first in the zip.
                Assert.Equal("mimetype", zip.Entries[0].FullName);
                XDocument content = XDocument.Load(zip.GetEntry("content.xml").Open());
                Assert.Equal(new[] { "Name", "Name2" }, content.Descendants(table + "table").Select(t => (string)t.Attribute(table + "name")));
                // Cells without attributes (covered or empty) are skipped. Integers, currency and
                // percentages all become float, and the date gets a midnight time.
                Assert.Equal("string:Title float:42 float:2.5 date:2020-05-01T00:00:00 float:12345678.91 float:0.25 string:wide string:tall string:a string:b",
                    string.Join(" ", content.Descendants(table + "table").First().Descendants(table + "table-cell").Where(c => c.HasAttributes).Select(c => c.Attribute(office + "value-type").Value + ":"
                        + ((string)c.Attribute(office + "value") ?? (string)c.Attribute(office + "date-value") ?? c.Value))));
            }
        }

        [Fact]
        public void OpenOfficeKeepsMergesAndStyle()
        {
            string output = Path.Combine(Run.Folder(), "out.ods");
            Export(Report, "writeOpenOffice", output);
            XNamespace table = "urn:oasis:names:tc:opendocument:xmlns:table:1.0", style = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
            XDocument content;
            using (var zip = new ZipArchive(File.OpenRead(output))) content = XDocument.Load(zip.GetEntry("content.xml").Open());
            XElement[] rows = content.Descendants(table + "table-row").ToArray();
            // "CxR" means columns spanned × rows spanned. Row 3 is wide over two columns, then a
            // covered cell, then tall over two rows. Row 4 holds a and b, then the cell that tall
            // covers.
            Assert.Equal("table-cell 2x1, covered-table-cell x, table-cell 1x2, table-cell x, table-cell x, covered-table-cell x",
                string.Join(", ", rows[2].Elements().Concat(rows[3].Elements()).Select(c => c.Name.LocalName + " "
                    + (string)c.Attribute(table + "number-columns-spanned") + "x" + (string)c.Attribute(table + "number-rows-spanned"))));
            string name = (string)rows[0].Elements().First().Attribute(table + "style-name");
            // Skip(1) drops the style's own name. The remaining attribute values, in document
            // order, give the family, fill, alignment, weight and colour, lowercased.
            Assert.Equal("table-cell #ffff00 center bold #c00000", string.Join(" ", content.Descendants(style + "style")
                .Single(s => (string)s.Attribute(style + "name") == name).DescendantsAndSelf().SelectMany(e => e.Attributes()).Skip(1).Select(a => a.Value)));
        }

        [Fact]
        public void TextUsesTheDelimiterTakesLaterSheetsAndGoesOnPastAWrongInteger()
        {
            string output = Path.Combine(Run.Folder(), "out.csv");
            // "x" is not an integer, and 3000000000 exceeds the Int32 maximum of 2147483647. Each
            // prints exceptionInfo, and the export goes on with an empty field.
            string printed = Export("<report><sheet name=\"S\"><row><col>a,b</col><col type=\"integer\">x</col><col type=\"float\">1.5</col><col type=\"integer\">3000000000</col></row>"
                + "<row><col>c \"d\"</col></row></sheet><sheet name=\"T\"><row><col>e</col></row></sheet></report>", "writeCVS", output, "delimiter=,");
            Assert.Contains("exceptionInfo: wrong format, expected Integer, got :x", printed);
            Assert.Contains("exceptionInfo: wrong format, expected Integer, got :3000000000", printed);
            // A field containing the delimiter is quoted, and inner quotes are doubled. Every line
            // has four fields, the widest row, and sheet T's row follows sheet S.
            Assert.Equal(new[] { "\"a,b\",,1.5,", "\"c \"\"d\"\"\",,,", "e,,," }, File.ReadAllLines(output));
        }

        [Fact]
        public void BrokenOrMissingXmlEndsWithStatusOne()
        {
            string output = Path.Combine(Run.Folder(), "out.xls");
            // The unclosed row makes the XML unparseable. This ends with return 1 but without the
            // missing-file message.
            string printed = Export("<report><sheet><row></sheet></report>", "writeExcel", output);
            Assert.Contains(": return: 1", printed);
            Assert.DoesNotContain("couldn't open xml file", printed);
            // The source output + ".xml" was never written, so this run also has to end with
            // return 1.
            Assert.Contains(": return: 1", Run.Main(output + ".xml", Run.Folder(), "writeExcel='" + output + "'"));
        }
    }
}
