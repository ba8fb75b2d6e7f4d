// Part of the Aspose.Words stand-in: reads RTF (through RtfPipe; PNG and JPEG pictures), DOCX, ODT,
// HTML (through HtmlAgilityPack), plain text and (WordDoc.cs) a Word 97-2003 .doc's text into paragraphs,
// runs and images, and writes them as HTML, DOCX, ODT, PDF and RTF. What a format cannot carry is left
// out with a warning.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Aspose.Words.Saving;
using Aspose.Words.Settings;
using HtmlAgilityPack;

namespace Aspose.Words
{
    static class WordsReader
    {
        static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        static readonly XNamespace Text = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
        static readonly XNamespace Style = "urn:oasis:names:tc:opendocument:xmlns:style:1.0";
        static readonly XNamespace Fo = "urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0";
        static readonly XNamespace Draw = "urn:oasis:names:tc:opendocument:xmlns:drawing:1.0";
        static readonly XNamespace Svg = "urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0";
        static readonly XNamespace XLink = "http://www.w3.org/1999/xlink";
        static readonly string[] blocks = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "pre", "blockquote", "tr", "td", "th", "dt", "dd", "table", "ul", "ol", "address", "section", "article", "header", "footer" };
        static readonly string[] dropped = { "script", "object", "embed", "iframe", "video", "audio", "applet", "canvas", "svg", "form" };

        internal static void Read(Document document, byte[] data, LoadFormat loadFormat, string folder)
        {
            string start = Decode(data.Take(512).ToArray()).TrimStart();
            if (start.StartsWith("{\\rtf"))
            {
                // RtfPipe throws on the zero dates of an info group (LibreOffice writes them), which the stand-in does
                // not read; a \nonshppict group is the fallback of the \shppict picture beside it.
                string rtf = Regex.Replace(Encoding.Default.GetString(data), @"\{\\(info|nonshppict)(?>[^{}\\]+|\\.|\{(?<d>)|\}(?<-d>))*(?(d)(?!))\}", "", RegexOptions.Singleline);
                ReadHtml(document, RtfPipe.Rtf.ToHtml(rtf, new RtfPipe.RtfHtmlSettings { ImageUriGetter = picture => RtfPicture(document, picture) }), folder);
            }
            else if (data.Length > 8 && BitConverter.ToUInt32(data, 0) == 0xE011CFD0)
                WordDoc.Read(document, data);
            else if (start.StartsWith("PK"))
            {
                using (ZipArchive zip = new ZipArchive(new MemoryStream(data)))
                {
                    if (zip.GetEntry("word/document.xml") != null)
                        ReadDocx(document, zip);
                    else if (zip.GetEntry("content.xml") != null)
                        ReadOdt(document, zip);
                    else
                        throw new UnsupportedFileFormatException("Unknown file format: a zip package that is neither DOCX nor ODT.");
                }
            }
            else if (loadFormat == LoadFormat.Html || Regex.IsMatch(start, "^<|<html", RegexOptions.IgnoreCase))
                ReadHtml(document, Decode(data), folder);
            else
            {
                string text = Decode(data);
                if (data.Contains((byte)0) || text.Contains('\uFFFD'))
                    throw new UnsupportedFileFormatException("Unknown file format: the stand-in reads RTF, DOCX, ODT, HTML, Word 97-2003 .doc and plain text.");
                foreach (string line in Regex.Split(text, "\r\n|\r|\n"))
                    AddText(document.Paragraphs.AddNew(), line, false, false);
            }
        }

        /// <summary>PNG and JPEG pictures go on as data: URIs, which ReadHtmlImage reads; others are left out.</summary>
        static string RtfPicture(Document document, RtfPipe.Picture picture)
        {
            string type = picture.MimeType();
            if (type == "image/png" || type == "image/jpeg")
                return "data:" + type + ";base64," + Convert.ToBase64String(picture.Bytes);
            document.Warn("Left out a picture of type " + type + ": the stand-in passes on PNG and JPEG pictures only.");
            return null;
        }

        static string Decode(byte[] data)
        {
            return new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
        }

        static Paragraph AddNew(this List<Paragraph> paragraphs)
        {
            Paragraph paragraph = new Paragraph();
            paragraphs.Add(paragraph);
            return paragraph;
        }

        /// <summary>Text joins the paragraph's last run where that has the same formatting.</summary>
        static void AddText(Paragraph paragraph, string text, bool bold, bool italic)
        {
            Run last = paragraph.Items.LastOrDefault() as Run;
            if (last != null && last.Bold == bold && last.Italic == italic)
                last.Text += text;
            else if (text.Length > 0)
                paragraph.Items.Add(new Run { Text = text, Bold = bold, Italic = italic });
        }

        static void ReadHtml(Document document, string html, string folder)
        {
            HtmlDocument page = new HtmlDocument();
            page.LoadHtml(html);
            Paragraph current = null;
            ReadHtmlNode(document, page.DocumentNode.SelectSingleNode("//body") ?? page.DocumentNode, folder, false, false, false, ref current);
        }

        static void ReadHtmlNode(Document document, HtmlNode node, string folder, bool bold, bool italic, bool pre, ref Paragraph current)
        {
            foreach (HtmlNode child in node.ChildNodes)
            {
                string name = child.Name.ToLowerInvariant();
                if (child.NodeType == HtmlNodeType.Text)
                {
                    string text = HtmlEntity.DeEntitize(child.InnerText);
                    if (!pre)
                        text = Regex.Replace(text, "\\s+", " ");
                    if (current == null || current.Items.Count == 0)
                        text = text.TrimStart();
                    if (text.Length > 0)
                        AddText(current ?? (current = document.Paragraphs.AddNew()), text, bold, italic);
                }
                else if (child.NodeType != HtmlNodeType.Element || name == "head" || name == "style" || name == "title" || name == "noscript")
                    continue;
                else if (dropped.Contains(name))
                    document.Warn("Left out <" + name + ">: the stand-in does not read it.");
                else if (name == "br")
                    AddText(current ?? (current = document.Paragraphs.AddNew()), "\v", bold, italic);
                else if (name == "img")
                    ReadHtmlImage(document, child, folder, current ?? (current = document.Paragraphs.AddNew()));
                else
                {
                    string style = child.GetAttributeValue("style", "").Replace(" ", "").ToLowerInvariant();
                    bool childBold = bold || name == "b" || name == "strong" || Regex.IsMatch(name, "^h\\d$") || style.Contains("font-weight:bold");
                    bool childItalic = italic || name == "i" || name == "em" || style.Contains("font-style:italic");
                    bool block = blocks.Contains(name);
                    if (block)
                        current = name == "p" || name == "li" || Regex.IsMatch(name, "^h\\d$") ? document.Paragraphs.AddNew() : null;
                    ReadHtmlNode(document, child, folder, childBold, childItalic, pre || name == "pre", ref current);
                    if (block)
                        current = null;
                }
            }
        }

        static void ReadHtmlImage(Document document, HtmlNode img, string folder, Paragraph paragraph)
        {
            string src = HtmlEntity.DeEntitize(img.GetAttributeValue("src", ""));
            Shape shape = new Shape { Width = img.GetAttributeValue("width", 0), Height = img.GetAttributeValue("height", 0) };
            Match data = Regex.Match(src, "^data:image/(\\w+);base64,(.*)$", RegexOptions.Singleline);
            string path = Uri.UnescapeDataString(src);
            string file = data.Success || Regex.IsMatch(src, "^https?://", RegexOptions.IgnoreCase) ? null : src.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? new Uri(src).LocalPath
                : folder != null || Path.IsPathRooted(path) ? Path.Combine(folder ?? "", path) : null;
            if (data.Success)
            {
                shape.ImageBytes = Convert.FromBase64String(data.Groups[2].Value);
                shape.Extension = "." + data.Groups[1].Value.Replace("jpeg", "jpg");
            }
            else if (Regex.IsMatch(src, "^https?://", RegexOptions.IgnoreCase))
                shape.Url = src;
            else if (file != null && File.Exists(file))
            {
                shape.ImageBytes = File.ReadAllBytes(file);
                shape.Extension = Path.GetExtension(file);
            }
            else
            {
                document.Warn("Left out the picture " + src + ".");
                return;
            }
            paragraph.Items.Add(shape);
        }

        internal static XDocument Part(ZipArchive zip, string name)
        {
            ZipArchiveEntry entry = zip.GetEntry(name);
            if (entry == null)
                return null;
            using (Stream stream = entry.Open())
                return XDocument.Load(stream);
        }

        static byte[] PartBytes(ZipArchive zip, string name)
        {
            ZipArchiveEntry entry = zip.GetEntry(name);
            if (entry == null)
                return null;
            MemoryStream bytes = new MemoryStream();
            using (Stream stream = entry.Open())
                stream.CopyTo(bytes);
            return bytes.ToArray();
        }

        static bool IsOn(XElement property)
        {
            return property != null && !new[] { "0", "false", "off" }.Contains((string)property.Attribute(W + "val"));
        }

        static void ReadDocx(Document document, ZipArchive zip)
        {
            XDocument relations = Part(zip, "word/_rels/document.xml.rels");
            // Only word/document.xml is read, so headers, footers, footnotes and comments are left
            // out. A run is bold or italic only through its own w:rPr, because character and
            // paragraph styles from styles.xml are never consulted. Aspose.Words loads all of
            // these parts and resolves the styles.
            foreach (XElement p in Part(zip, "word/document.xml").Descendants(W + "p"))
            {
                Paragraph paragraph = document.Paragraphs.AddNew();
                foreach (XElement run in p.Descendants(W + "r").Where(r => r.Ancestors(W + "p").First() == p))
                {
                    XElement properties = run.Element(W + "rPr");
                    bool bold = properties != null && IsOn(properties.Element(W + "b"));
                    bool italic = properties != null && IsOn(properties.Element(W + "i"));
                    foreach (XElement part in run.Elements())
                    {
                        if (part.Name == W + "t")
                            AddText(paragraph, part.Value, bold, italic);
                        else if (part.Name == W + "tab")
                            AddText(paragraph, "\t", bold, italic);
                        else if (part.Name == W + "br")
                            AddText(paragraph, "\v", bold, italic);
                        else if (part.Name == W + "drawing")
                        {
                            XElement blip = part.Descendants().FirstOrDefault(d => d.Name.LocalName == "blip");
                            XElement extent = part.Descendants().FirstOrDefault(d => d.Name.LocalName == "extent");
                            string id = blip == null ? null : (string)blip.Attribute(R + "embed");
                            XElement target = relations == null ? null : relations.Root.Elements().FirstOrDefault(e => (string)e.Attribute("Id") == id);
                            byte[] bytes = target == null ? null : PartBytes(zip, "word/" + ((string)target.Attribute("Target")).TrimStart('/').Replace("word/", ""));
                            if (bytes == null)
                                document.Warn("Left out a drawing that holds no embedded picture.");
                            else
                                paragraph.Items.Add(new Shape
                                {
                                    ImageBytes = bytes,
                                    Extension = Path.GetExtension((string)target.Attribute("Target")),
                                    Width = extent == null ? 0 : (int)((long)extent.Attribute("cx") / 9525),
                                    Height = extent == null ? 0 : (int)((long)extent.Attribute("cy") / 9525)
                                });
                        }
                        else if (part.Name == W + "object" || part.Name == W + "pict")
                            document.Warn("Left out an embedded object: the stand-in does not read it.");
                    }
                }
            }
        }

        static void ReadOdt(Document document, ZipArchive zip)
        {
            XDocument content = Part(zip, "content.xml");
            // Styles come from content.xml alone, and a style's parent-style-name is never
            // followed. Bold or italic that comes from styles.xml or from a parent style is
            // therefore lost, where Aspose.Words resolves both.
            Dictionary<string, XElement> styles = content.Descendants(Style + "style")
                .GroupBy(s => (string)s.Attribute(Style + "name")).ToDictionary(g => g.Key, g => g.First().Element(Style + "text-properties"));
            foreach (XElement p in content.Descendants().Where(e => e.Name == Text + "p" || e.Name == Text + "h"))
                ReadOdtNode(document, zip, styles, p, document.Paragraphs.AddNew(), false, false);
        }

        static void ReadOdtNode(Document document, ZipArchive zip, Dictionary<string, XElement> styles, XElement element, Paragraph paragraph, bool bold, bool italic)
        {
            XElement properties;
            if (styles.TryGetValue((string)element.Attribute(Text + "style-name") ?? "", out properties) && properties != null)
            {
                bold |= (string)properties.Attribute(Fo + "font-weight") == "bold";
                italic |= (string)properties.Attribute(Fo + "font-style") == "italic";
            }
            foreach (XNode node in element.Nodes())
            {
                XElement child = node as XElement;
                if (child == null)
                    AddText(paragraph, ((XText)node).Value, bold, italic);
                else if (child.Name == Text + "s")
                    AddText(paragraph, new string(' ', (int?)child.Attribute(Text + "c") ?? 1), bold, italic);
                else if (child.Name == Text + "tab")
                    AddText(paragraph, "\t", bold, italic);
                else if (child.Name == Text + "line-break")
                    AddText(paragraph, "\v", bold, italic);
                else if (child.Name == Draw + "frame")
                {
                    XElement image = child.Element(Draw + "image");
                    string href = image == null ? null : (string)image.Attribute(XLink + "href");
                    byte[] bytes = href == null ? null : PartBytes(zip, href);
                    if (bytes == null)
                        document.Warn("Left out a frame that holds no embedded picture.");
                    else
                        paragraph.Items.Add(new Shape { ImageBytes = bytes, Extension = Path.GetExtension(href), Width = Pixels(child.Attribute(Svg + "width")), Height = Pixels(child.Attribute(Svg + "height")) });
                }
                else if (child.Name != Text + "p" && child.Name != Text + "h" && child.Name != Text + "note")
                    ReadOdtNode(document, zip, styles, child, paragraph, bold, italic);
            }
        }

        /// <summary>An ODF length such as 2.5cm or 1in in pixels at 96 per inch.</summary>
        static int Pixels(XAttribute length)
        {
            Match m = Regex.Match((string)length ?? "", "^([\\d.]+)(cm|mm|in|pt)$");
            if (!m.Success)
                return 0;
            double inches = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) / (m.Groups[2].Value == "cm" ? 2.54 : m.Groups[2].Value == "mm" ? 25.4 : m.Groups[2].Value == "pt" ? 72 : 1);
            return (int)Math.Round(inches * 96);
        }
    }

    static class WordsWriter
    {
        const string WordNamespace = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
        const string OfficeNamespaces = "xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:style=\"urn:oasis:names:tc:opendocument:xmlns:style:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" xmlns:fo=\"urn:oasis:names:tc:opendocument:xmlns:xsl-fo-compatible:1.0\" office:version=\"1.2\"";

        internal static void Write(Document document, string fileName, Saving.SaveOptions saveOptions)
        {
            if (saveOptions.SaveFormat == SaveFormat.Html)
            {
                WriteHtml(document, fileName, (HtmlSaveOptions)saveOptions);
                return;
            }
            foreach (Shape shape in document.GetChildNodes(NodeType.Shape, true))
                if (shape.Url != null || saveOptions.SaveFormat == SaveFormat.Pdf || saveOptions.SaveFormat == SaveFormat.Doc)
                    document.Warn("Left out an image: the stand-in writes linked images to HTML only, and images to HTML, DOCX and ODT.");
            // Every output format uses the first section's page size and margins for the whole
            // document, where Aspose.Words keeps each section's own page setup.
            PageSetup page = document.FirstSection.PageSetup;
            List<Shape> pictures = document.GetChildNodes(NodeType.Shape, true).Cast<Shape>().Where(shape => shape.Url == null).ToList();
            Func<int, string> part = i => "image" + (i + 1) + pictures[i].Extension;
            Func<int, string> mediaType = i => "image/" + pictures[i].Extension.TrimStart('.').ToLowerInvariant().Replace("jpg", "jpeg");
            switch (saveOptions.SaveFormat)
            {
                // PDF gets only each paragraph's plain text, in one Helvetica size. Bold and
                // italic are dropped and tabs become single spaces. Aspose.Words lays out the
                // document's own fonts and formatting.
                case SaveFormat.Pdf:
                    PdfWriter.Write(fileName, new[] { document.Paragraphs.Select(p => p.GetText().TrimEnd('\r').Replace('\v', '\n').Replace('\t', ' ')) },
                        page.PageWidth, page.PageHeight, page.TopMargin, page.RightMargin, page.BottomMargin, page.LeftMargin);
                    break;
                case SaveFormat.Docx:
                    WriteZip(fileName, new object[] {
                        "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                            + "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/><Override PartName=\"/word/settings.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.settings+xml\"/>"
                            + string.Concat(pictures.Select((p, i) => "<Override PartName=\"/word/media/" + part(i) + "\" ContentType=\"" + mediaType(i) + "\"/>")) + "</Types>",
                        "_rels/.rels", Relationships("officeDocument", "word/document.xml"),
                        "word/_rels/document.xml.rels", Relationships("settings", "settings.xml", pictures.Select((p, i) => "media/" + part(i))),
                        "word/settings.xml", "<w:settings " + WordNamespace + ">" + (document.ViewOptions.ViewType == ViewType.PageLayout ? "<w:view w:val=\"print\"/>" : "") + "</w:settings>",
                        "word/document.xml", DocxBody(document, page, pictures) }
                        .Concat(pictures.SelectMany((p, i) => new object[] { "word/media/" + part(i), p.ImageBytes })).ToArray());
                    break;
                case SaveFormat.Odt:
                    WriteZip(fileName, new object[] {
                        "mimetype", "application/vnd.oasis.opendocument.text",
                        "META-INF/manifest.xml", "<manifest:manifest xmlns:manifest=\"urn:oasis:names:tc:opendocument:xmlns:manifest:1.0\" manifest:version=\"1.2\"><manifest:file-entry manifest:full-path=\"/\" manifest:media-type=\"application/vnd.oasis.opendocument.text\"/>"
                            + "<manifest:file-entry manifest:full-path=\"content.xml\" manifest:media-type=\"text/xml\"/><manifest:file-entry manifest:full-path=\"styles.xml\" manifest:media-type=\"text/xml\"/>"
                            + string.Concat(pictures.Select((p, i) => "<manifest:file-entry manifest:full-path=\"Pictures/" + part(i) + "\" manifest:media-type=\"" + mediaType(i) + "\"/>")) + "</manifest:manifest>",
                        "styles.xml", string.Format(CultureInfo.InvariantCulture, "<office:document-styles " + OfficeNamespaces + "><office:automatic-styles><style:page-layout style:name=\"pm1\"><style:page-layout-properties fo:page-width=\"{0}pt\" fo:page-height=\"{1}pt\" fo:margin-top=\"{2}pt\" fo:margin-right=\"{3}pt\" fo:margin-bottom=\"{4}pt\" fo:margin-left=\"{5}pt\"/></style:page-layout></office:automatic-styles>"
                            + "<office:master-styles><style:master-page style:name=\"Standard\" style:page-layout-name=\"pm1\"/></office:master-styles></office:document-styles>", page.PageWidth, page.PageHeight, page.TopMargin, page.RightMargin, page.BottomMargin, page.LeftMargin),
                        "content.xml", OdtBody(document, pictures, part) }
                        .Concat(pictures.SelectMany((p, i) => new object[] { "Pictures/" + part(i), p.ImageBytes })).ToArray());
                    break;
                // Every format not handled above, SaveFormat.Doc among them, is written as RTF.
                // Only runs are written, so pictures are left out. For Doc, Aspose.Words writes a
                // binary Word 97-2003 file instead.
                default:
                    File.WriteAllText(fileName, Rtf(document, page), Encoding.ASCII);
                    break;
            }
        }

        static void WriteHtml(Document document, string fileName, HtmlSaveOptions saveOptions)
        {
            if (saveOptions.DocumentPartSavingCallback != null)
                saveOptions.DocumentPartSavingCallback.DocumentPartSaving(new DocumentPartSavingArgs());
            string htmlFolder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            string imagesFolder = saveOptions.ImagesFolder == null || saveOptions.ImagesFolder.Length == 0 ? htmlFolder : Path.GetFullPath(saveOptions.ImagesFolder);
            int images = 0;
            StringBuilder html = new StringBuilder("<html>\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n<title></title>\n</head>\n<body>\n");
            foreach (Paragraph paragraph in document.Paragraphs)
            {
                html.Append("<p>");
                foreach (Node item in paragraph.Items)
                {
                    Run run = item as Run;
                    Shape shape = item as Shape;
                    if (run != null)
                        html.Append(run.Bold || run.Italic ? "<span style=\"" + (run.Bold ? "font-weight:bold;" : "") + (run.Italic ? "font-style:italic;" : "") + "\">" : "<span>")
                            .Append(System.Net.WebUtility.HtmlEncode(run.Text).Replace("\v", "<br />")).Append("</span>");
                    else
                    {
                        string src = shape.Url;
                        if (src == null)
                        {
                            ImageSavingArgs args = new ImageSavingArgs(Path.GetFileNameWithoutExtension(fileName) + "." + (++images).ToString("000") + shape.Extension);
                            if (saveOptions.ImageSavingCallback != null)
                                saveOptions.ImageSavingCallback.ImageSaving(args);
                            File.WriteAllBytes(Path.Combine(imagesFolder, args.ImageFileName), shape.ImageBytes);
                            src = imagesFolder == htmlFolder ? args.ImageFileName : Path.Combine(imagesFolder, args.ImageFileName);
                        }
                        html.Append("<img src=\"").Append(System.Net.WebUtility.HtmlEncode(src)).Append('"');
                        if (shape.Width > 0 && shape.Height > 0)
                            html.Append(" width=\"" + shape.Width + "\" height=\"" + shape.Height + "\"");
                        html.Append(" alt=\"\" />");
                    }
                }
                html.Append("</p>\n");
            }
            File.WriteAllText(fileName, html.Append("</body>\n</html>").ToString());
        }

        /// <summary>The relationship rId1 of this type, then rId2 on to each picture given.</summary>
        static string Relationships(string type, string target, IEnumerable<string> images = null)
        {
            return "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/" + type + "\" Target=\"" + target + "\"/>"
                + string.Concat((images ?? new string[0]).Select((image, i) => "<Relationship Id=\"rId" + (i + 2) + "\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/image\" Target=\"" + image + "\"/>")) + "</Relationships>";
        }

        /// <summary>The picture's size in pixels: as the source gave it, else the image's own.</summary>
        static System.Drawing.Size Size(Shape shape)
        {
            if (shape.Width > 0 && shape.Height > 0)
                return new System.Drawing.Size(shape.Width, shape.Height);
            using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(shape.ImageBytes)))
                return image.Size;
        }

        static IEnumerable<Run> Runs(Paragraph paragraph)
        {
            return paragraph.Items.OfType<Run>();
        }

        static string DocxBody(Document document, PageSetup page, List<Shape> pictures)
        {
            StringBuilder body = new StringBuilder("<w:document " + WordNamespace + " xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><w:body>");
            foreach (Paragraph paragraph in document.Paragraphs)
            {
                body.Append("<w:p>");
                foreach (Node item in paragraph.Items)
                {
                    Run run = item as Run;
                    int picture = pictures.IndexOf(item as Shape) + 1;
                    // an inline picture, its size in EMU (9525 a pixel)
                    System.Drawing.Size size = picture > 0 ? Size(pictures[picture - 1]) : default(System.Drawing.Size);
                    if (picture > 0)
                        body.AppendFormat("<w:r><w:drawing><wp:inline><wp:extent cx=\"{0}\" cy=\"{1}\"/><wp:docPr id=\"{2}\" name=\"Picture {2}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"{2}\" name=\"Picture {2}\"/><pic:cNvPicPr/></pic:nvPicPr>"
                            + "<pic:blipFill><a:blip r:embed=\"rId{3}\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{0}\" cy=\"{1}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing></w:r>",
                            size.Width * 9525L, size.Height * 9525L, picture, picture + 1);
                    else if (run != null)
                        body.Append("<w:r>").Append(run.Bold || run.Italic ? "<w:rPr>" + (run.Bold ? "<w:b/>" : "") + (run.Italic ? "<w:i/>" : "") + "</w:rPr>" : "")
                        .Append("<w:t xml:space=\"preserve\">").Append(SecurityElement.Escape(run.Text).Replace("\t", "</w:t><w:tab/><w:t xml:space=\"preserve\">").Replace("\v", "</w:t><w:br/><w:t xml:space=\"preserve\">")).Append("</w:t></w:r>");
                }
                body.Append("</w:p>");
            }
            // sizes in twentieths of a point
            return body.AppendFormat(CultureInfo.InvariantCulture, "<w:sectPr><w:pgSz w:w=\"{0:0}\" w:h=\"{1:0}\"/><w:pgMar w:top=\"{2:0}\" w:right=\"{3:0}\" w:bottom=\"{4:0}\" w:left=\"{5:0}\" w:header=\"720\" w:footer=\"720\" w:gutter=\"0\"/></w:sectPr></w:body></w:document>",
                page.PageWidth * 20, page.PageHeight * 20, page.TopMargin * 20, page.RightMargin * 20, page.BottomMargin * 20, page.LeftMargin * 20).ToString();
        }

        static string OdtBody(Document document, List<Shape> pictures, Func<int, string> part)
        {
            StringBuilder body = new StringBuilder("<office:document-content " + OfficeNamespaces + " xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><office:automatic-styles>"
                + "<style:style style:name=\"T1\" style:family=\"text\"><style:text-properties fo:font-weight=\"bold\"/></style:style>"
                + "<style:style style:name=\"T2\" style:family=\"text\"><style:text-properties fo:font-style=\"italic\"/></style:style>"
                + "<style:style style:name=\"T3\" style:family=\"text\"><style:text-properties fo:font-weight=\"bold\" fo:font-style=\"italic\"/></style:style>"
                + "</office:automatic-styles><office:body><office:text>");
            foreach (Paragraph paragraph in document.Paragraphs)
            {
                body.Append("<text:p>");
                foreach (Node item in paragraph.Items)
                {
                    Run run = item as Run;
                    int picture = pictures.IndexOf(item as Shape) + 1;
                    // sizes in inches at 96 pixels an inch
                    System.Drawing.Size size = picture > 0 ? Size(pictures[picture - 1]) : default(System.Drawing.Size);
                    if (picture > 0)
                        body.AppendFormat(CultureInfo.InvariantCulture, "<draw:frame draw:name=\"Picture {0}\" text:anchor-type=\"as-char\" svg:width=\"{1:0.###}in\" svg:height=\"{2:0.###}in\"><draw:image xlink:href=\"Pictures/{3}\" xlink:type=\"simple\" xlink:show=\"embed\" xlink:actuate=\"onLoad\"/></draw:frame>",
                            picture, size.Width / 96.0, size.Height / 96.0, part(picture - 1));
                    else if (run != null)
                        body.Append("<text:span").Append(run.Bold || run.Italic ? " text:style-name=\"T" + ((run.Bold ? 1 : 0) + (run.Italic ? 2 : 0)) + "\"" : "").Append('>')
                        .Append(SecurityElement.Escape(run.Text).Replace("\t", "<text:tab/>").Replace("\v", "<text:line-break/>")).Append("</text:span>");
                }
                body.Append("</text:p>");
            }
            return body.Append("</office:text></office:body></office:document-content>").ToString();
        }

        /// <summary>Rich Text, which Word opens under a .doc name; \viewkind1 is the page layout view.</summary>
        static string Rtf(Document document, PageSetup page)
        {
            StringBuilder rtf = new StringBuilder();
            rtf.AppendFormat(CultureInfo.InvariantCulture, "{{\\rtf1\\ansi\\ansicpg1252\\deff0{{\\fonttbl{{\\f0 Times New Roman;}}}}\\paperw{0:0}\\paperh{1:0}\\margt{2:0}\\margr{3:0}\\margb{4:0}\\margl{5:0}{6}\n",
                page.PageWidth * 20, page.PageHeight * 20, page.TopMargin * 20, page.RightMargin * 20, page.BottomMargin * 20, page.LeftMargin * 20, document.ViewOptions.ViewType == ViewType.PageLayout ? "\\viewkind1" : "");
            foreach (Paragraph paragraph in document.Paragraphs)
            {
                rtf.Append("\\pard ");
                foreach (Run run in Runs(paragraph))
                {
                    rtf.Append('{').Append(run.Bold ? "\\b " : "").Append(run.Italic ? "\\i " : "");
                    foreach (char c in run.Text)
                    {
                        if (c == '\\' || c == '{' || c == '}')
                            rtf.Append('\\').Append(c);
                        else if (c == '\t')
                            rtf.Append("\\tab ");
                        else if (c == '\v')
                            rtf.Append("\\line ");
                        else if (c > 127)
                            rtf.Append("\\u" + (short)c + "?");
                        else
                            rtf.Append(c);
                    }
                    rtf.Append('}');
                }
                rtf.Append("\\par\n");
            }
            return rtf.Append('}').ToString();
        }

        /// <summary>
        /// A zip of the named parts, in order: text parts get an XML declaration, byte parts go as
        /// they are. ODF asks for its mimetype part first and stored, which
        /// ZipArchive does not do (it deflates even at NoCompression), so a zip of just that part is
        /// written by hand and ZipArchive adds the rest.
        /// </summary>
        internal static void WriteZip(string fileName, params object[] namesAndContents)
        {
            using (FileStream stream = File.Create(fileName))
            {
                int first = 0;
                if ((string)namesAndContents[0] == "mimetype")
                {
                    byte[] name = Encoding.ASCII.GetBytes("mimetype"), data = Encoding.ASCII.GetBytes((string)namesAndContents[1]);
                    uint crc = ~data.Aggregate(0xFFFFFFFFu, (c, b) => Enumerable.Range(0, 8).Aggregate(c ^ b, (x, i) => x >> 1 ^ 0xEDB88320u & (uint)-(x & 1)));
                    BinaryWriter w = new BinaryWriter(stream);
                    Action common = () => { w.Write(0L); w.Write(crc); w.Write(data.Length); w.Write(data.Length); w.Write((short)name.Length); };
                    w.Write(0x04034B50); w.Write((short)10); common(); w.Write((short)0); w.Write(name); w.Write(data);
                    w.Write(0x02014B50); w.Write((short)20); w.Write((short)10); common(); w.Write(0L); w.Write(0L); w.Write(name);
                    w.Write(0x06054B50); w.Write(0); w.Write((short)1); w.Write((short)1); w.Write(46 + name.Length); w.Write(30 + name.Length + data.Length); w.Write((short)0);
                    w.Flush();
                    first = 2;
                }
                using (ZipArchive zip = new ZipArchive(stream, first == 0 ? ZipArchiveMode.Create : ZipArchiveMode.Update))
                {
                    for (int i = first; i < namesAndContents.Length; i += 2)
                        using (Stream part = zip.CreateEntry((string)namesAndContents[i]).Open())
                        {
                            byte[] bytes = namesAndContents[i + 1] as byte[] ?? new UTF8Encoding(false).GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n" + namesAndContents[i + 1]);
                            part.Write(bytes, 0, bytes.Length);
                        }
                }
            }
        }
    }
}
