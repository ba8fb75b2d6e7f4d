/*
 * Builds survey inputs (semicolon and comma CSV, plain .xls and RC4-protected .xls), runs the
 * importer on each through Run, and checks the printed log plus the primDoc XML, HTML text and
 * comment .txt files left in the work folder. Import is the shared entry point, and Names and
 * Attributes pull the values each assertion compares. Book builds a one-answer-row workbook that
 * WriteEncrypted can turn into a password-protected file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using NPOI.HSSF.Model;
using NPOI.HSSF.Record;
using NPOI.HSSF.Record.Crypto;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using Xunit;

namespace GarsaNo.Tests
{
    public class SurveyTests
    {
        /// <summary>Imports the source; returns what was printed, the work folder and each document's primDoc.</summary>
        internal static string Import(string source, out string work, out XElement[] documents, params string[] options)
        {
            // The source path and a fresh folder come first, and extra options such as "survey" or
            // "encoding=1252" follow them in order.
            string temp = Run.Folder(), printed = Run.Main(new[] { source, temp }.Concat(options).ToArray());
            work = Run.WorkFolder(temp);
            // Single throws if an .xml file holds no primDoc or more than one, so every output
            // file must carry exactly one document.
            documents = Directory.GetFiles(work, "*.xml").Select(f => XDocument.Load(f).Descendants("primDoc").Single()).ToArray();
            return printed;
        }

        /// <summary>
        /// Returns the name attribute of each child of the named list, in document order, so
        /// assertions compare order too.
        /// </summary>
        internal static string[] Names(XElement document, string list) { return document.Element(list).Elements().Select(e => (string)e.Attribute("name")).ToArray(); }

        /// <summary>
        /// A missing attribute casts to null, so an absent value shows up as null rather than
        /// throwing.
        /// </summary>
        static string[] Attributes(XElement element, params string[] names) { return names.Select(a => (string)element.Attribute(a)).ToArray(); }

        static string Source(string name, string text = "")
        {
            // The file goes into a fresh folder; with the default text it is empty, ready to be
            // overwritten by a writer such as Book or File.WriteAllText.
            string source = Path.Combine(Run.Folder(), name);
            File.WriteAllText(source, text);
            return source;
        }

        /// <summary>An .xls with a header row and an answer row; "=" starts a formula.</summary>
        static HSSFWorkbook Book(string[] header, params object[] answers)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("answers");
            NPOI.SS.UserModel.IRow head = sheet.CreateRow(0), row = sheet.CreateRow(1);
            // answers must be at least as long as header, and each answer must be a double,
            // DateTime or string, or the string cast throws.
            for (int i = 0; i < header.Length; i++)
            {
                head.CreateCell(i).SetCellValue(header[i]);
                var cell = row.CreateCell(i);
                if (answers[i] is double) cell.SetCellValue((double)answers[i]);
                else if (answers[i] is DateTime) { cell.SetCellValue((DateTime)answers[i]); cell.CellStyle = book.CreateCellStyle(); cell.CellStyle.DataFormat = 14; }
                else if (((string)answers[i]).StartsWith("=")) cell.SetCellFormula(((string)answers[i]).Substring(1));
                else cell.SetCellValue((string)answers[i]);
            }
            // Evaluating stores each formula's cached result in the file, which is how "=1+2" can
            // be read back as "3".
            book.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
            return book;
        }

        [Fact]
        public void CsvRowsBecomeDocuments()
        {
            string source = Source("survey.csv", "!name;^author;&date;~comment;.smoker;:city;#langs;<skip;answer::What do you think?\n"
                + "Anna;Bob;2020-05-01;first note;yes;Berlin;de, en;hidden;\"Fine; \"\"really\"\"\nwell\"\n\nBen;;2021-01-02;;no;Paris;fr;x;5\n"), work;
            XElement[] documents;
            string printed = Import(source, out work, out documents, "survey");

            Assert.Contains(": max:2", printed);
            // Each row becomes one document with its own .html, so two rows give two url lines;
            // the blank line between the rows yields no document.
            Assert.Equal(3, Regex.Matches(printed, ": done:1").Count);
            Assert.Equal(2, Regex.Matches(printed, ": url:.*\\.html").Count);
            Assert.Contains(": return: 0", printed);
            // The map goes from comment text to file name, because comment attributes hold the
            // name of the .txt file and not the text.
            var comments = Directory.GetFiles(work, "*.txt").ToDictionary(File.ReadAllText, Path.GetFileNameWithoutExtension);
            // Ordinal order puts uppercase "W" before lowercase "f".
            Assert.Equal(new[] { "What do you think?", "first note" }, comments.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "Anna", "Ben" }, documents.Select(d => (string)d.Attribute("name")).OrderBy(n => n));

            XElement anna = documents.Single(d => (string)d.Attribute("name") == "Anna");
            Assert.Equal(new[] { "Bob", "2020-05-01T00:00:00", comments["first note"] }, Attributes(anna, "au", "cDate", "comment"));
            // The quoted field keeps its semicolon, turns "" into a quote, and turns the embedded
            // newline into a br element.
            Assert.Contains("<span class=\"caseHeader\" id=\"3\">answer</span><span id=\"4\"><br id=\"5\"/>Fine; &quot;really&quot;<br id=\"6\"/>well<br id=\"7\"/><br id=\"8\"/></span>",
                File.ReadAllText(Path.Combine(work, (string)anna.Attribute("loc") + ".html")));
            XElement quotation = anna.Element("quotations").Element("q"), code = anna.Element("codes").Element("code");
            // The length is 19 because the name joins the two lines with a space: "Fine;
            // \"really\"" is 14 characters, plus the space and "well".
            Assert.Equal(new[] { "Fine; \"really\" well", "8", "19" }, Attributes(quotation, "name", "startIndex", "length"));
            Assert.Equal(new[] { "answer", comments["What do you think?"] }, Attributes(code, "name", "comment"));
            Assert.Equal(new[] { (string)quotation.Attribute("id"), (string)code.Attribute("id"), "answer" }, Attributes(anna.Element("links").Element("ilink"), "target", "qRef", "codeName"));
            // The "." column adds a bare family, ":" adds column::value, and "#" splits its comma
            // list into one family per item.
            Assert.Equal(new[] { "Imported Survey Data", "smoker", "city::Berlin", "langs::de", "langs::en" }, Names(anna, "families"));
            // Ben's empty author and comment cells are left blank, and his only quotation is the
            // answer "5".
            Assert.Equal(new[] { "5" }, Names(documents.Single(d => d != anna), "quotations"));
        }

        [Fact]
        public void XlsAndCommaCsvWithItsEncodingImport()
        {
            string source = Source("survey.xls"), work;
            using (var file = File.Create(source)) Book(new[] { "!name", "&date", "score", "sum", "" }, "Cara", new DateTime(2021, 3, 4), 2.5, "=1+2", "x").Write(file);
            XElement[] documents;
            // There are 10 cells in 2 rows of 5 columns, and 7 strings: five header texts, the
            // empty one included, plus "Cara" and "x".
            Assert.Contains("cells: 10, strings: 7, formulas: 1", Import(source, out work, out documents, "survey"));
            Assert.Equal(new[] { "Cara", "2021-03-04T00:00:00" }, Attributes(documents.Single(), "name", "cDate"));
            // Only score and sum give quotations: the date feeds cDate and the column with the
            // empty header adds nothing.
            Assert.Equal(new[] { "2.5", "3" }, Names(documents[0], "quotations"));

            source = Source("survey.csv");
            File.WriteAllText(source, "!name,answer\r\nDo\u00f1a,\"yes, surely\"\r\n", Encoding.GetEncoding(1252));
            Import(source, out work, out documents, "survey=,", "encoding=1252");
            Assert.Equal("Do\u00f1a", (string)documents.Single().Attribute("name"));
            Assert.Equal(new[] { "yes, surely" }, Names(documents.Single(), "quotations"));
        }

        [Fact]
        public void ProtectedXlsNeedsItsPassword()
        {
            string source = Source("protected.xls"), work;
            WriteEncrypted(Book(new[] { "!name", "answer" }, "Eve", "hidden words"), source, "secret");
            // Reading the raw bytes as ISO-8859-1 shows the answer text is not stored in plain
            // form.
            Assert.DoesNotContain("hidden words", File.ReadAllText(source, Encoding.GetEncoding("ISO-8859-1")));
            XElement[] documents;

            // Without the password the import reports an exception and writes no HTML text.
            Assert.Contains("exception: 8", Import(source, out work, out documents, "survey"));
            Assert.Empty(Directory.GetFiles(work, "*.html"));
            Import(source, out work, out documents, "survey", "password='secret'");
            Assert.Equal(new[] { "hidden words" }, Names(documents.Single(), "quotations"));
        }

        /// <summary>NPOI 2.7.2 writes no encrypted .xls, so this encrypts as Excel 97 does (RC4, MS-XLS 2.2.10): a FILEPASS
        /// record after the first BOF, then each record's data XORed with the key stream at its offset, but what stays plain.</summary>
        static void WriteEncrypted(HSSFWorkbook book, string path, string password)
        {
            // check starts with 32 bytes; only its second half is filled below.
            byte[] salt = Guid.NewGuid().ToByteArray(), check = new byte[32];
            var key = Biff8EncryptionKey.Create(password, salt);
            MD5.Create().ComputeHash(new byte[16]).CopyTo(check, 16);
            // The 32-byte verifier pair is encrypted from key stream position 0, which is how a
            // reader tests a password against the FILEPASS record.
            new Biff8RC4(0, key).Xor(check, 0, 32);
            var filePass = new RecordInputStream(new MemoryStream(new byte[] { 0x2F, 0, 54, 0, 1, 0, 1, 0, 1, 0 }.Concat(salt).Concat(check).ToArray()));
            filePass.NextRecord();
            // The workbook's record list is private, so reflection reaches it; index 1 puts the
            // FILEPASS right after the first record.
            var records = (WorkbookRecordList)typeof(InternalWorkbook).GetField("records", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(book.Workbook);
            records.Add(1, new FilePassRecord(filePass));
            var plain = new MemoryStream();
            book.Write(plain);
            var ole = new POIFSFileSystem(new MemoryStream(plain.ToArray()));
            byte[] b = NPOI.Util.IOUtils.ToByteArray(ole.CreateDocumentInputStream("Workbook"));
            // Each record has a 4-byte header whose length sits at offset 2; this and the next
            // line step p past the first two records.
            int p = 4 + BitConverter.ToUInt16(b, 2);
            p += 4 + BitConverter.ToUInt16(b, p + 2);
            // The key stream starts at the stream offset p, so that byte positions in the stream
            // and in the key stream stay aligned.
            var rc4 = new Biff8RC4(p, key);
            for (int length; p < b.Length; p += 4 + length)
            {
                int sid = BitConverter.ToUInt16(b, p), clear;
                length = BitConverter.ToUInt16(b, p + 2);
                // Records whose sid is in the list stay fully plain, sid 0x85 keeps its first 4
                // data bytes plain, and every other record is encrypted from its first data byte.
                clear = new[] { 0x809, 0x2F, 0x194, 0x195, 0xE1, 0x196, 0x138 }.Contains(sid) ? length : sid == 0x85 ? 4 : 0;
                // XORing a throwaway buffer uses up key stream for the header and the plain bytes.
                // For example, a 0x85 record at 100 skips 8 bytes, so its data from 108 uses key
                // stream from 108.
                rc4.Xor(new byte[4 + clear], 0, 4 + clear);
                rc4.Xor(b, p + 4 + clear, length - clear);
            }
            // The old Workbook stream is deleted first so the encrypted bytes replace it under the
            // same name.
            ole.Root.GetEntry("Workbook").Delete();
            ole.CreateDocument(new MemoryStream(b), "Workbook");
            using (var file = File.Create(path)) ole.WriteFileSystem(file);
        }
    }
}
