/*
 * These tests run the converter end to end. Each fact writes a source into a fresh folder from
 * Run.Folder and runs Run.Main on it. It then checks the printed callback lines and the single
 * page left in Run.WorkFolder. Page finds that page, checks that its name is the MD5 of its bytes
 * and returns its text, and AssertNumbered checks the ids in its body. The last two facts call
 * HtmlConverter.processResult directly on a written page and record the callbacks with Recorder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using RENVETIX.ElsaTia.AsposeExtensions;
using Xunit;

namespace GarsaNo.Tests
{
    /// <summary>The default conversion: a document, a text or an empty source to a numbered page.</summary>
    public class ConversionTests
    {
        /// <summary>
        /// Ids must run 0, 1, 2 in document order, and there must be exactly as many of them as
        /// opening tags that start with a lowercase letter, so every body element carries one. For
        /// example, "&lt;body id=\"0\"&gt;&lt;p id=\"1\"&gt;" gives ids [0,1] and two tag starts.
        /// Comments ("&lt;!") and closing tags ("&lt;/") don't match "&lt;[a-z]", so they need no
        /// id.
        /// </summary>
        static void AssertNumbered(string page)
        {
            // Only the text from the first "<body" on is checked, so elements in the head may stay
            // unnumbered.
            string body = page.Substring(page.IndexOf("<body"));
            List<int> ids = Regex.Matches(body, " id=\"(\\d+)\"").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.Equal(Enumerable.Range(0, ids.Count), ids);
            Assert.Equal(Regex.Matches(body, "<[a-z]").Count, ids.Count);
        }

        internal static string Page(string temp)
        {
            // Single fails unless the work folder holds exactly one .html file.
            string page = Directory.GetFiles(Run.WorkFolder(temp), "*.html").Single();
            // BitConverter gives dash-separated uppercase pairs, so removing dashes and lowering
            // them yields the 32-character lowercase hex digest that must be the file name.
            string hash = BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(page))).Replace("-", "").ToLowerInvariant();
            Assert.Equal(hash + ".html", Path.GetFileName(page));
            return File.ReadAllText(page);
        }

        [Fact]
        public void DocxWithAnImageBecomesANumberedPageNamedByItsHash()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "letter.docx");
            Run.Zip(source, "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"><w:body>"
                    + "<w:p><w:r><w:t>Dear Anna,</w:t></w:r></w:p><w:p><w:r><w:rPr><w:b/></w:rPr><w:t>thanks</w:t></w:r><w:r><w:t xml:space=\"preserve\"> for the caf\u00e9 &amp; cake.</w:t></w:r>"
                    + "<w:r><w:drawing><wp:inline><wp:extent cx=\"952500\" cy=\"476250\"/><a:graphic><a:graphicData><a:blip r:embed=\"rId7\"/></a:graphicData></a:graphic></wp:inline></w:drawing></w:r></w:p></w:body></w:document>",
                "word/_rels/document.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId7\" Target=\"media/image1.png\"/></Relationships>",
                "word/media/image1.png", "picture bytes");

            string printed = Run.Main(source, temp);

            string page = Page(temp);
            AssertNumbered(page);
            Assert.Contains(">Dear Anna,</span></p>", page);
            // The bold run and the run after it become separate spans, the second with id 5. The
            // accented letter is written as the numeric reference &#233;, and the ampersand stays
            // escaped.
            Assert.Contains(">thanks</span><span id=\"5\"> for the caf&#233; &amp; cake.</span>", page);
            // The src is taken as a file name relative to the work folder, where the image's bytes
            // must have been copied unchanged.
            string image = Regex.Match(page, "<img src=\"([^\"]+)\" width=\"100\" height=\"50\" id=\"6\"/>").Groups[1].Value;
            Assert.Equal("picture bytes", File.ReadAllText(Path.Combine(Run.WorkFolder(temp), image)));
            Assert.Contains("image callback " + Path.GetFileNameWithoutExtension(image), printed);
            Assert.Contains(": image:" + image, printed);
            // The printed output must name the hashed page in a url line, followed later by a
            // return line of 0.
            Assert.Matches(": url:.*[0-9a-f]{32}\\.html\\s+.*: return: 0", printed);
        }

        [Fact]
        public void HtmlWithAWebImageAndDroppedScriptKeepsItsText()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "page.htm");
            // The newline and indentation before "three" should collapse to one space, the img
            // should lose its alt, and the script should be left out with a warning.
            File.WriteAllText(source, "<html><head><title>T</title></head><body><h1>Title</h1><p>One <i>two</i>\n  three<img src=\"https://example.invalid/a.png\" alt=\"x\"></p><script>var x;</script></body></html>");

            string printed = Run.Main(source, temp);

            string page = Page(temp);
            AssertNumbered(page);
            // The italic element comes back as a span with a font-style, and the web image keeps
            // its absolute src rather than being copied.
            Assert.Contains("<span id=\"4\">One </span><span style=\"font-style:italic;\" id=\"5\">two</span><span id=\"6\"> three</span><img src=\"https://example.invalid/a.png\" id=\"7\"/>", page);
            Assert.Contains(": url:https://example.invalid/a.png", printed);
            Assert.Contains(": warning: Left out <script>", printed);
        }

        [Fact]
        public void RtfWithZeroDatesPicturesAndATableRow()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "saved.rtf");
            string png = "89504E470D0A1A0A0000000D4948445200000001000000010802000000907753DE0000000C49444154789C63606060000000040001F61738550000000049454E44AE426082";
            // The info group carries an all-zero creation time. The picture appears once as
            // shppict with its nonshppict alternative and once as a standalone metafile, followed
            // by a two-cell table row.
            File.WriteAllText(source, "{\\rtf1\\ansi{\\info{\\creatim\\yr0\\mo0\\dy0\\hr0\\min0}}\\pard Text {\\*\\shppict{\\pict\\pngblip " + png + "}}{\\nonshppict{\\pict\\wmetafile8 0100}}{\\pict\\wmetafile8 0100}\\par"
                + "\\trowd\\cellx1000\\cellx2000\\intbl Code\\cell Count\\cell\\row\\pard\\par}");

            string printed = Run.Main(source, temp);

            string page = Page(temp);
            AssertNumbered(page);
            // Exactly one img is expected, so neither metafile copy may produce an image.
            string image = Regex.Matches(page, "<img src=\"([^\"]+)\"").Cast<Match>().Single().Groups[1].Value;
            Assert.Contains(">Text </span><img", page);
            // The hex of the written image file must equal the png hex embedded in the source.
            Assert.Equal(png, BitConverter.ToString(File.ReadAllBytes(Path.Combine(Run.WorkFolder(temp), image))).Replace("-", ""));
            Assert.Contains("image callback " + Path.GetFileNameWithoutExtension(image), printed);
            // Each table cell is expected as its own paragraph, the two separated by a newline.
            Assert.Matches(">Code</span></p>\n<p id=\"\\d+\"><span id=\"\\d+\">Count</span></p>", page);
            // Exactly one metafile warning is expected, so the nonshppict copy must not add a
            // second one.
            Assert.Single(Regex.Matches(printed, "warning: Left out a picture of type windows/metafile"));
        }

        [Fact]
        public void WordDocGivesItsParagraphsAndCellsWithoutFieldInstructions()
        {
            string temp = Run.Folder();

            // The .doc is read from a data folder next to the test assembly.
            string printed = Run.Main(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "paragraphs-and-table.doc"), temp);

            string page = Page(temp);
            AssertNumbered(page);
            // Only the visible text of the linked paragraph appears, and the two cells follow as
            // plain paragraphs.
            Assert.Contains("<p id=\"1\"><span id=\"2\">One.</span></p>\n<p id=\"3\"><span id=\"4\">Two linked.</span></p>\n"
                + "<p id=\"5\"><span id=\"6\">A1</span></p>\n<p id=\"7\"><span id=\"8\">B1</span></p>", page);
            Assert.Contains(": warning: Read only the text of a Word 97-2003 .doc", printed);
        }

        [Fact]
        public void TextSourceGivesOneParagraphALine()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "notes.TXT");
            // CRLF, LF and lone CR each end a line, so the five lines give five paragraphs. The
            // upper-case extension must still be read as text.
            File.WriteAllText(source, "one & two\r\nthree\n\nfour\rfive");

            Run.Main(source, temp);

            string page = Page(temp);
            AssertNumbered(page);
            // The blank line becomes a paragraph holding a numbered br, and the body itself takes
            // id 0.
            Assert.EndsWith("id=\"0\"><p id=\"1\"><span id=\"2\">one &amp; two</span></p><p id=\"3\"><span id=\"4\">three</span></p>"
                + "<p id=\"5\"><span id=\"6\"><br id=\"7\"/></span></p><p id=\"8\"><span id=\"9\">four</span></p><p id=\"10\"><span id=\"11\">five</span></p></body></html>", page);
        }

        [Fact]
        public void EmptySourceGivesTheEmptyPage()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "empty.rtf");
            // An empty .rtf still yields one paragraph with a br and a return of 0.
            File.WriteAllText(source, "");
            string printed = Run.Main(source, temp);
            Assert.EndsWith("<p id=\"1\"><span id=\"2\"><br id=\"3\"/></span></p></body></html>", Page(temp));
            Assert.Contains("return: 0", printed);
        }

        [Fact]
        public void UnreadableSourceIsReportedAndLogged()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "old.doc");
            File.WriteAllBytes(source, new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0, 0, 0 });

            // The extra arguments give the folder for the exception log and a password.
            string printed = Run.Main(source, temp, "logpath='" + temp + "'", "password='secret'");

            // A failure prints the numeric value of the exception instead of a return line, and it
            // leaves no file in the work folder.
            Assert.Contains("exception: " + (int)Exceptions.UNKNOWNFORMAT, printed);
            Assert.DoesNotContain("return:", printed);
            Assert.Contains("Filename: " + source, File.ReadAllText(Path.Combine(temp, "ElsaTiaRTFConverterException.log")));
            Assert.Empty(Directory.GetFiles(Run.WorkFolder(temp)));
        }

        /// <summary>
        /// Records only exception, url and image calls, in call order; the other callbacks are
        /// ignored.
        /// </summary>
        class Recorder : ConverterCallback
        {
            public readonly List<string> Lines = new List<string>();
            public void exception(Exceptions e) { Lines.Add("exception " + e); }
            public void exception(Exceptions e, string info) { Lines.Add("exception " + e + " " + info); }
            public void setMaxProgress(int max) { }
            public void done(int done) { }
            public void url(string urlstring) { Lines.Add("url " + urlstring); }
            public void status(int status) { }
            public void warning(string warning) { }
            public void image(string image) { Lines.Add("image " + image); }
        }

        [Fact]
        public void ProcessResultNumbersElementsAndKeepsText()
        {
            string file = Path.Combine(Run.Folder(), "page.html");
            // The head's title keeps its own id and gets no number. The comments contain a ">"
            // that must not end a tag, and the body has a single-quoted class. The div's existing
            // id 9 is to be replaced by 1, and one img's alt holds a ">" inside quotes.
            File.WriteAllText(file, "<html><head><title id=\"t\">A &amp; B</title></head><!-- c > d --><body class='x'>\n<div id=\"9\"><p>a <b>b<i>c</i></b></p>"
                + "<!-- note --><img class=\"big\" src=\"pic.png\" width=\"3\" alt='x > y' height=\"4\"/><img src='http://h.invalid/p.png'><br/></div></body></html>");
            Recorder recorder = new Recorder();

            new HtmlConverter(recorder).processResult(file, "");

            // The img loses its class and alt but keeps src, width and height in order. The body's
            // id is appended after its class.
            Assert.Equal("<html><head><title id=\"t\">A &amp; B</title></head><!-- c > d --><body class='x' id=\"0\">\n<div id=\"1\"><p id=\"2\">a <b id=\"3\">b<i id=\"4\">c</i></b></p>"
                + "<!-- note --><img src=\"pic.png\" width=\"3\" height=\"4\" id=\"5\"/><img src='http://h.invalid/p.png' id=\"6\"><br id=\"7\"/></div></body></html>", File.ReadAllText(file));
            // A relative src is reported as an image and an absolute http src as a url, in page
            // order.
            Assert.Equal(new[] { "image pic.png", "url http://h.invalid/p.png" }, recorder.Lines);
        }

        [Fact]
        public void ProcessResultLeavesAPageThatEndsInsideATag()
        {
            string file = Path.Combine(Run.Folder(), "cut.html");
            File.WriteAllText(file, "<html><body><p>text</p><img src=\"a.png");
            Recorder recorder = new Recorder();

            new HtmlConverter(recorder).processResult(file, "");
            // The second call uses the parameterless constructor and must also leave the file as
            // it was without throwing.
            new HtmlConverter().processResult(file, "");

            Assert.Equal("<html><body><p>text</p><img src=\"a.png", File.ReadAllText(file));
            // The cut page gives exactly one CANTPARSE to the recorder and no image report for the
            // unfinished img.
            Assert.Equal(new[] { "exception CANTPARSE" }, recorder.Lines);
        }
    }
}
