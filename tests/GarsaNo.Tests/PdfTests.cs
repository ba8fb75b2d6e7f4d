/*
 * Converts EPUB, PPTX and PPT sources to PDF and reads the result back as text through pdftotext,
 * where pages end in form feeds. An HTML report is exported through the exportDOCX,
 * exportOpenOffice, exportPDF, exportHTML and exportDOC options. Each export's markup is checked
 * for text runs, picture size, page setup and embedded media. The printed lines are checked for
 * warnings, return codes and exception codes. The Pdf helper picks the run's one PDF.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using RENVETIX.ElsaTia.AsposeExtensions;
using Xunit;

namespace GarsaNo.Tests
{
    /// <summary>EPUB and slides to PDF, and the report export in its five formats.</summary>
    public class PdfTests
    {
        /// <summary>
        /// Single fails if the run wrote no PDF or more than one.
        /// </summary>
        static string Pdf(string temp) { return Directory.GetFiles(Run.WorkFolder(temp), "*.pdf").Single(); }

        [Fact]
        public void EpubBecomesAPdfOfItsChaptersInReadingOrder()
        {
            string temp = Run.Folder();
            string xhtml = "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>t</title></head><body>";
            // The manifest lists two.xhtml before one.xhtml, but the spine names a then b. Chapter
            // order must therefore follow the spine.
            string source = Run.Zip(Path.Combine(temp, "book.epub"), "mimetype", "application/epub+zip",
                "META-INF/container.xml", "<container xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"><rootfiles><rootfile full-path=\"OPS/book.opf\"/></rootfiles></container>",
                "OPS/book.opf", "<package xmlns=\"http://www.idpf.org/2007/opf\"><manifest><item id=\"b\" href=\"two.xhtml\"/><item id=\"a\" href=\"one.xhtml\"/></manifest><spine><itemref idref=\"a\"/><itemref idref=\"b\"/></spine></package>",
                "OPS/one.xhtml", xhtml + "<h1>Chapter one</h1><p>Na\u00efve caf\u00e9 (opening)</p><img src=\"cover.png\"/></body></html>",
                "OPS/two.xhtml", xhtml + "<h1>Chapter two</h1><p>The end</p></body></html>");

            string printed = Run.Main(source, temp);

            // Each chapter ends in a form feed, so each starts its own page. cover.png is not in
            // the package, which produces the warning below.
            Assert.Equal("Chapter one\nNa\u00efve caf\u00e9 (opening)\n\n\fChapter two\nThe end\n\n\f", Run.PdfText(Pdf(temp)));
            Assert.Contains(": warning: Left out the picture cover.png", printed);
            Assert.Contains(": return: 1", printed);
        }

        [Fact]
        public void SlidesBecomeOnePageEachInPresentationOrder()
        {
            string temp = Run.Folder();
            string ns = "xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
            // sldIdLst names rId9 before rId8, and the rels map rId9 to slide1 and rId8 to slide2.
            // The deck order is therefore slide1 then slide2. The two runs "Point " and "one" join
            // into one line.
            string source = Run.Zip(Path.Combine(temp, "deck.pptx"),
                "ppt/presentation.xml", "<p:presentation " + ns + "><p:sldIdLst><p:sldId r:id=\"rId9\"/><p:sldId r:id=\"rId8\"/></p:sldIdLst></p:presentation>",
                "ppt/_rels/presentation.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId8\" Target=\"slides/slide2.xml\"/><Relationship Id=\"rId9\" Target=\"slides/slide1.xml\"/></Relationships>",
                "ppt/slides/slide1.xml", "<p:sld " + ns + "><p:sp><a:p><a:r><a:t>Agenda</a:t></a:r></a:p><a:p><a:r><a:t>Point </a:t></a:r><a:r><a:t>one</a:t></a:r></a:p></p:sp><p:pic/></p:sld>",
                "ppt/slides/slide2.xml", "<p:sld " + ns + "><p:sp><a:p><a:r><a:t>Thanks</a:t></a:r></a:p></p:sp></p:sld>");

            string printed = Run.Main(source, temp);

            Assert.Equal("Agenda\nPoint one\n\n\fThanks\n\n\f", Run.PdfText(Pdf(temp)));
            Assert.Contains(": warning: Left out a picture on slide 1", printed);
            Assert.Contains(": return: 1", printed);
        }

        [Fact]
        public void PptSlidesBecomeOnePageEach()
        {
            string temp = Run.Folder();
            // A binary .ppt from the test data folder must give the same text as the PPTX deck
            // above.
            string printed = Run.Main(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "data", "slides.ppt"), temp);

            Assert.Equal("Agenda\nPoint one\n\n\fThanks\n\n\f", Run.PdfText(Pdf(temp)));
            Assert.Contains(": return: 1", printed);
        }

        [Fact]
        public void PptThatIsNoPresentationIsAnUnknownFormat()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "notes.ppt");
            // A text file under a .ppt name must fail with UNKNOWNFORMAT, not be treated as a
            // presentation.
            File.WriteAllText(source, "no presentation");
            Assert.Contains("exception: " + (int)Exceptions.UNKNOWNFORMAT, Run.Main(source, temp));
        }

        [Fact]
        public void ReportIsExportedInEachFormat()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "report.html");
            string picture = Path.Combine(temp, "pic.png");
            // Only the eight-byte PNG signature, enough for the exports to embed the bytes
            // unchanged.
            File.WriteAllBytes(picture, new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            File.WriteAllText(source, "<html><body><p>First <b>finding</b><img src=\"" + picture + "\" width=\"4\" height=\"2\"></p><p>Second &amp; last</p></body></html>");
            // Runs Main with the option followed by the quoted output path. It asserts that the
            // url line names that path and returns the path.
            string Export(string option, string name)
            {
                string output = Path.Combine(temp, name);
                Assert.Contains(": url:" + output, Run.Main(source, temp, option + "'" + output + "'"));
                return output;
            }
            string Part(string zip, string part)
            {
                using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                using (var reader = new StreamReader(archive.GetEntry(part).Open()))
                    return reader.ReadToEnd();
            }

            string docx = Part(Export("exportDOCX=", "r.docx"), "word/document.xml");
            // The extent is in EMU at 96 pixels per inch: 4 px is 4/96 in × 914400 = 38100, and 2
            // px gives 19050.
            Assert.Matches("First </w:t>.*finding</w:t>.*<wp:extent cx=\"38100\" cy=\"19050\"/>.*r:embed=\"rId2\".*Second &amp; last</w:t>", docx);
            Assert.Contains("Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/image\" Target=\"media/image1.png\"", Part(Path.Combine(temp, "r.docx"), "word/_rels/document.xml.rels"));
            Assert.Equal(File.ReadAllText(picture), Part(Path.Combine(temp, "r.docx"), "word/media/image1.png"));
            string region = RegionInfo.CurrentRegion.EnglishName;
            bool letter = region == "United States" || region == "Canada" || region == "Mexico";
            // Twips: US Letter is 8.5×11 in × 1440 = 12240×15840. Other regions get A4,
            // 11906×16838.
            Assert.Contains(letter ? "<w:pgSz w:w=\"12240\" w:h=\"15840\"/>" : "<w:pgSz w:w=\"11906\" w:h=\"16838\"/>", docx);
            Assert.Contains("<w:pgMar w:top=\"1134\" w:right=\"1134\" w:bottom=\"1134\" w:left=\"1134\"", docx);
            Assert.Contains("<w:view w:val=\"print\"/>", Part(Path.Combine(temp, "r.docx"), "word/settings.xml"));
            // The same 4×2 px picture in inches: 4/96 ≈ 0.042 and 2/96 ≈ 0.021.
            Assert.Matches("First </text:span>.*finding</text:span><draw:frame [^>]*svg:width=\"0.042in\" svg:height=\"0.021in\"><draw:image xlink:href=\"Pictures/image1.png\".*Second &amp; last</text:span>", Part(Export("exportOpenOffice=", "r.odt"), "content.xml"));
            Assert.Equal(File.ReadAllText(picture), Part(Path.Combine(temp, "r.odt"), "Pictures/image1.png"));
            Assert.Equal("First finding\nSecond & last\n\n\f", Run.PdfText(Export("exportPDF=", "r.pdf")));
            Assert.Matches("(?s)First </span>.*finding</span>.*Second &amp; last</span>", File.ReadAllText(Export("exportHTML=", "r.html")));
            // exportDOC writes RTF: the file starts with {\rtf1, and the bold run appears as {\b
            // finding}.
            Assert.Matches("(?s)^\\{\\\\rtf1.*\\{First \\}\\{\\\\b finding\\}\\\\par\n.*\\{Second & last\\}\\\\par", File.ReadAllText(Export("exportDOC=", "r.doc")));
        }

        [Fact]
        public void ReportFailuresAreReported()
        {
            string temp = Run.Folder();
            // A missing source with an export option still ends with return 1.
            Assert.Contains(": return: 1", Run.Main(Path.Combine(temp, "missing.html"), temp, "exportPDF='" + Path.Combine(temp, "r.pdf") + "'"));

            string source = Path.Combine(temp, "report.html");
            File.WriteAllText(source, "<p>text</p>");
            // Writing into a folder that does not exist must print exceptionInfo and must not
            // report success.
            string printed = Run.Main(source, temp, "exportDOCX='" + Path.Combine(temp, "no", "such", "r.docx") + "'");
            Assert.Contains("exceptionInfo: ", printed);
            Assert.DoesNotContain("return: 0", printed);
        }
    }
}
