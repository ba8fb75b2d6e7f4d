// Stand-in for Aspose.Pdf, with the members that GarsaNo calls: an EPUB is read in reading order
// (container, package, spine), each spine document through the Aspose.Words stand-in's HTML reader,
// and saved as a PDF of their paragraphs' text, each on new pages; pictures are left out, each with
// a warning.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Aspose.Pdf
{
    public enum ReturnAction { Continue, Abort }
    public interface IWarningCallback { ReturnAction Warning(WarningInfo warning); }
    public class WarningInfo
    {
        internal WarningInfo(string warningMessage) { WarningMessage = warningMessage; }
        public string WarningMessage { get; }
    }
    public class InvalidFileFormatException : Exception { public InvalidFileFormatException(string message) : base(message) { } }
    public class LoadOptions { public IWarningCallback WarningHandler { get; set; } }
    public class EpubLoadOptions : LoadOptions { }

    public class Document
    {
        readonly List<List<string>> chapters = new List<List<string>>();

        public Document(string filename, LoadOptions options)
        {
            WarningForwarder warnings = new WarningForwarder { Handler = options.WarningHandler };
            ZipArchive epub;
            try { epub = ZipFile.OpenRead(filename); }
            catch (InvalidDataException) { throw new InvalidFileFormatException("Not an EPUB: " + filename + " is no zip package."); }
            using (epub)
            {
                XDocument container = Words.WordsReader.Part(epub, "META-INF/container.xml");
                string packagePath = container == null ? null : container.Descendants().Where(e => e.Name.LocalName == "rootfile").Select(e => (string)e.Attribute("full-path")).FirstOrDefault();
                XDocument package = packagePath == null ? null : Words.WordsReader.Part(epub, packagePath);
                if (package == null)
                    throw new InvalidFileFormatException("Not an EPUB: " + filename + " has no package document.");
                string folder = packagePath.Contains('/') ? packagePath.Substring(0, packagePath.LastIndexOf('/') + 1) : "";
                Dictionary<string, string> manifest = package.Descendants().Where(e => e.Name.LocalName == "item")
                    .ToDictionary(e => (string)e.Attribute("id"), e => folder + Uri.UnescapeDataString((string)e.Attribute("href")));
                foreach (XElement itemref in package.Descendants().Where(e => e.Name.LocalName == "itemref"))
                {
                    using (Stream chapter = epub.GetEntry(manifest[(string)itemref.Attribute("idref")]).Open())
                    {
                        Words.Document html = new Words.Document(chapter, new Words.LoadOptions { LoadFormat = Words.LoadFormat.Html, WarningCallback = warnings });
                        foreach (Words.Node picture in html.GetChildNodes(Words.NodeType.Shape, true))
                            warnings.Warning("Left out a picture: the stand-in renders text only.");
                        chapters.Add(html.GetChildNodes(Words.NodeType.Paragraph, true).Select(p => p.GetText().TrimEnd('\r').Replace('\v', '\n')).ToList());
                    }
                }
            }
        }

        /// <summary>Saves the text as PDF on A4 pages with 2.5 cm margins, each chapter from a new page.</summary>
        public void Save(string outputFileName)
        {
            PdfWriter.Write(outputFileName, chapters, 595.3, 841.9, 70.85, 70.85, 70.85, 70.85);
        }

        /// <summary>Hands the HTML reader's warnings on to the EPUB's warning handler.</summary>
        class WarningForwarder : Words.IWarningCallback
        {
            internal IWarningCallback Handler;
            public void Warning(Words.WarningInfo info) { Warning(info.Description); }
            internal void Warning(string message)
            {
                if (Handler != null)
                    Handler.Warning(new WarningInfo(message));
            }
        }
    }
}
