/*
 * Converts documents into HTML or PDF with the Aspose libraries and then post-processes the
 * results. convert loads any file Aspose.Words accepts and saves it as HTML. convertEpub and
 * convertSlides write PDF instead, and parseText wraps a plain text file as HTML itself.
 * processResult then rewrites a saved page in place: it gives the body and each start tag inside
 * it a sequential id and reports img sources. Progress, URLs and errors go to the callback, which
 * each step checks for null. Every failure also reaches Helper.writeExceptionData through
 * reportFailure.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Words;
using Aspose.Words.Saving;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    /// <summary>
    /// Turns documents into numbered HTML pages, where the body has id 0 and every element in it
    /// the next id in document order; EPUB and slides become PDF.
    /// </summary>
    public class HtmlConverter : GarsaNo
    {
        /// <summary>
        /// Passed to Helper.writeExceptionData with every failure; it is an empty string until the
        /// caller sets it.
        /// </summary>
        public string logpath = "";

        public HtmlConverter()
        {
        }

        public HtmlConverter(ConverterCallback c)
        {
            callback = c;
        }

        /// <summary>
        /// Saves the source as HTML at output, its images in workPath. False when it cannot be
        /// converted, after the exception has been reported and logged.
        /// </summary>
        public bool convert(string source, string output, string tempPath, string workPath)
        {
            try
            {
                // One handler object serves as the warning, image-saving and part-saving callback,
                // and it relays each of them to the same callback.
                CallbackHandler handler = new CallbackHandler();
                handler.setCallbackConverter(callback);
                LoadOptions loadOptions = new LoadOptions();
                loadOptions.WarningCallback = handler;
                // When no password is set, an encrypted source fails with
                // IncorrectPasswordException, which reportFailure maps to PROTECTED.
                if (password != null)
                    loadOptions.Password = password;
                Document doc = new Document(source, loadOptions);

                HtmlSaveOptions saveOptions = new HtmlSaveOptions();
                saveOptions.ImageSavingCallback = handler;
                saveOptions.DocumentPartSavingCallback = handler;
                // Images are written into workPath rather than beside the output file.
                saveOptions.ImagesFolder = workPath;
                doc.Save(output, saveOptions);
                return true;
            }
            catch (Exception e)
            {
                // Each library throws its own unsupported-format exception, so the caller decides
                // that flag and reportFailure only reads it.
                reportFailure(e, e is UnsupportedFileFormatException, source, workPath);
                return false;
            }
        }

        /// <summary>
        /// EPUB to PDF; the PDF keeps its GUID name.
        /// </summary>
        public void convertEpub(string source, string output)
        {
            try
            {
                PDFCallbackHandler handler = new PDFCallbackHandler();
                handler.setCallbackConverter(callback);
                Aspose.Pdf.EpubLoadOptions loadOptions = new Aspose.Pdf.EpubLoadOptions();
                loadOptions.WarningHandler = handler;
                Aspose.Pdf.Document doc = new Aspose.Pdf.Document(source, loadOptions);
                doc.Save(output);
                // Runs only after Save has returned, so the reported URL always names a file that
                // was written.
                reportPdf(output);
            }
            catch (Exception e)
            {
                // These conversions have no work folder, so the folder of the output stands in as
                // the one passed to the log.
                reportFailure(e, e is Aspose.Pdf.InvalidFileFormatException, source, Path.GetDirectoryName(output));
            }
        }

        /// <summary>
        /// A presentation to PDF; the PDF keeps its GUID name.
        /// </summary>
        public void convertSlides(string source, string output)
        {
            try
            {
                SlidesCallbackHandler handler = new SlidesCallbackHandler();
                handler.setCallbackConverter(callback);
                Aspose.Slides.LoadOptions loadOptions = new Aspose.Slides.LoadOptions();
                loadOptions.WarningCallback = handler;
                // The using block disposes the presentation even when Save throws.
                using (Aspose.Slides.Presentation presentation = new Aspose.Slides.Presentation(source, loadOptions))
                {
                    presentation.Save(output, Aspose.Slides.Export.SaveFormat.Pdf);
                }
                reportPdf(output);
            }
            catch (Exception e)
            {
                reportFailure(e, e is Aspose.Slides.UnsupportedFormatException, source, Path.GetDirectoryName(output));
            }
        }

        private void reportPdf(string output)
        {
            if (callback != null)
            {
                callback.url(output);
                callback.status((int)ReturnCodes.ISPDFNOW);
            }
        }

        private void reportFailure(Exception e, bool unknownFormat, string source, string workPath)
        {
            if (callback != null)
            {
                // The checks run in a fixed order: unknown format wins over every other case, then
                // memory, then password, and anything left becomes ERROR with the exception's
                // message.
                if (unknownFormat)
                    callback.exception(Exceptions.UNKNOWNFORMAT);
                else if (e is OutOfMemoryException)
                    callback.exception(Exceptions.OUTOFMEMORY);
                else if (e is IncorrectPasswordException)
                    callback.exception(Exceptions.PROTECTED);
                else
                    callback.exception(Exceptions.ERROR, e.Message);
            }
            // Runs whether or not a callback exists, so failures are logged even without a
            // listener.
            Helper.writeExceptionData(e, source, workPath, logpath);
        }

        /// <summary>
        /// Group 1 is the attribute name and group 2 is the optional value, double-quoted,
        /// single-quoted or bare. For example, `class="a b" hidden` gives two matches: `class="a
        /// b"` with group 2 `"a b"`, and `hidden` with an empty group 2.
        /// </summary>
        private static readonly Regex attributePattern = new Regex("([^\\s=/]+)(?:\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^\\s\"'>]+))?");

        /// <summary>
        /// Numbers the page in place: body id 0, then every element inside it the next id in
        /// document order. Text and head stay as they are; an img keeps only src, width and height.
        /// </summary>
        public void processResult(string htmlFile, string workPath)
        {
            string page = File.ReadAllText(htmlFile);
            // The capacity is a quarter larger than the page to leave room for the added id
            // attributes.
            StringBuilder result = new StringBuilder(page.Length + page.Length / 4);
            StringBuilder tag = new StringBuilder();
            TextParserStates state = TextParserStates.NORMAL;
            char quote = '"';
            // The value -1 means outside the body; numberTag sets it to 0 at the body tag and back
            // to -1 at the end tag.
            int nextId = -1;

            // NORMAL copies text through. TAGBEGIN collects everything between '<' and '>',
            // without the brackets. TAGATTRIBUTE holds a quoted value, so a '>' inside quotes does
            // not end the tag.
            foreach (char c in page)
            {
                switch (state)
                {
                    case TextParserStates.NORMAL:
                        if (c == '<')
                        {
                            tag.Clear();
                            state = TextParserStates.TAGBEGIN;
                        }
                        else
                            result.Append(c);
                        break;
                    case TextParserStates.TAGBEGIN:
                        // quotes count in tags, not in comments and declarations
                        if ((c == '"' || c == '\'') && tag.Length > 0 && tag[0] != '!')
                        {
                            quote = c;
                            state = TextParserStates.TAGATTRIBUTE;
                        }
                        else if (c == '>' && (!tag.ToString().StartsWith("!--") || tag.ToString().EndsWith("--")))
                        {
                            result.Append(numberTag(tag.ToString(), ref nextId));
                            state = TextParserStates.NORMAL;
                            // Breaking here keeps the closing '>' out of the tag text, because
                            // numberTag adds its own brackets.
                            break;
                        }
                        tag.Append(c);
                        break;
                    case TextParserStates.TAGATTRIBUTE:
                        // inside a quoted attribute value
                        if (c == quote)
                            state = TextParserStates.TAGBEGIN;
                        tag.Append(c);
                        break;
                }
            }

            // An unclosed tag or quote at the end leaves the file untouched. CANTPARSE is reported
            // only when a callback exists; otherwise nothing is reported.
            if (state != TextParserStates.NORMAL)
            {
                if (callback != null)
                    callback.exception(Exceptions.CANTPARSE);
                return;
            }
            File.WriteAllText(htmlFile, result.ToString());
        }

        /// <summary>
        /// The tag rewritten with its id; nextId is -1 before the body opens and after it closes.
        /// </summary>
        private string numberTag(string tag, ref int nextId)
        {
            // Takes an optional '/' followed by the run up to the first space or '/': "img src=x/"
            // gives "img", "br/" gives "br", and "/body" gives "/body".
            Match name = Regex.Match(tag, "^/?[^\\s/]+");
            string tagName = name.Value.ToLowerInvariant();
            // Both checks come before the skip test below. As a result, the body tag itself is
            // numbered 0, and the closing body tag stops numbering, so anything after it keeps its
            // text.
            if (tagName == "/body")
                nextId = -1;
            if (tagName == "body")
                nextId = 0;
            // End tags, comments, declarations, processing instructions and every tag outside the
            // body come back exactly as they were read.
            if (tagName.StartsWith("/") || tagName.StartsWith("!") || tagName.StartsWith("?") || nextId < 0)
                return "<" + tag + ">";

            bool selfClosing = tag.EndsWith("/");
            StringBuilder rewritten = new StringBuilder("<" + name.Value);
            // For "br/", the name is two characters long and the trailing '/' is dropped, so the
            // attribute text is empty and the result is `<br id="n"/>`.
            foreach (Match attribute in attributePattern.Matches(tag.Substring(name.Length, tag.Length - name.Length - (selfClosing ? 1 : 0))))
            {
                string attributeName = attribute.Groups[1].Value.ToLowerInvariant();
                // Any existing id is dropped so the new one is the only id; an img also loses
                // every attribute except src, width and height.
                if (attributeName == "id" || (tagName == "img" && attributeName != "src" && attributeName != "width" && attributeName != "height"))
                    continue;
                // Each attribute is copied verbatim, keeping its original quoting and case.
                rewritten.Append(' ').Append(attribute.Value);
                if (tagName == "img" && attributeName == "src")
                    reportImage(WebUtility.HtmlDecode(attribute.Groups[2].Value.Trim('"', '\'')));
            }
            // The post-increment gives the body 0, the first element inside it 1, and so on.
            rewritten.Append(" id=\"").Append(nextId++).Append('"');
            return rewritten.Append(selfClosing ? "/>" : ">").ToString();
        }

        private void reportImage(string src)
        {
            if (callback == null)
                return;
            // Only http and https URLs go to url. Relative paths, data URIs and every other form
            // go to image.
            if (src.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || src.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                callback.url(src);
            else
                callback.image(src);
        }

        /// <summary>
        /// Renames the file to the hex of its partial MD5, keeping the extension.
        /// </summary>
        public void renameFile(string file)
        {
            StringBuilder hash = new StringBuilder();
            // Each hash byte becomes two lowercase hex digits.
            foreach (byte b in PartialMD5.ComputeHash(file))
                hash.Append(b.ToString("x2"));
            string renamed = Path.Combine(Path.GetDirectoryName(file), hash + Path.GetExtension(file));
            // File.Move throws when a file with the new name already exists, and the completion is
            // reported only after a successful move.
            File.Move(file, renamed);
            if (callback != null)
            {
                callback.url(renamed);
                callback.status((int)ReturnCodes.COMPLETED);
            }
        }

        /// <summary>
        /// Writes a text file as a numbered page: a paragraph with one span for each line, and
        /// saveEmpty's empty paragraph for an empty line. CR, LF and CRLF each end a line.
        /// </summary>
        public void parseText(string source, string output)
        {
            StringBuilder body = new StringBuilder();
            StringBuilder line = new StringBuilder();
            // Each line uses two ids, and an empty line uses three. For the lines "a" and "", the
            // first gives p 1 and span 2, and the second gives p 3, span 4 and br 5.
            int id = 1;
            TextStates state = TextStates.LEAD;
            foreach (char c in File.ReadAllText(source))
            {
                // After '\r', a following '\n' only completes CRLF. The line has already ended, so
                // this adds no second empty line.
                if (c == '\n' && state == TextStates.CARRIAGE)
                {
                    state = TextStates.CARRIAGEBREAK;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    appendLine(body, line, ref id);
                    state = c == '\r' ? TextStates.CARRIAGE : TextStates.BREAK;
                }
                else
                {
                    line.Append(c);
                    state = TextStates.NORMAL;
                }
            }
            // Text after the last line break still becomes a line. A file that ends with a break
            // gains no extra empty line, and an empty file stays in LEAD, so it gives no
            // paragraphs.
            if (state == TextStates.NORMAL)
                appendLine(body, line, ref id);
            File.WriteAllText(output, emptyPageHead + body + "</body></html>");
        }

        private static void appendLine(StringBuilder body, StringBuilder line, ref int id)
        {
            body.Append("<p id=\"" + id++ + "\"><span id=\"" + id++ + "\">");
            if (line.Length == 0)
                body.Append("<br id=\"" + id++ + "\"/>");
            // The text is HTML-encoded. The builder is cleared so the next line starts empty.
            body.Append(WebUtility.HtmlEncode(line.ToString())).Append("</span></p>");
            line.Clear();
        }
    }
}
