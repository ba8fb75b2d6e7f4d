// Stand-in for Aspose.Words, with the members that GarsaNo calls. A document is one section of
// paragraphs holding runs and images. WordsReader reads RTF, DOCX, ODT, HTML, plain text and a .doc's text
// (an encrypted DOCX or ODT with LoadOptions.Password, decrypted by Decryption.cs);
// WordsWriter writes HTML, DOCX, ODT, PDF and, for SaveFormat.Doc, RTF: the stand-in cannot write
// Word 97's binary format, and Word opens RTF under a .doc name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aspose.Words.Saving;
using Aspose.Words.Settings;

namespace Aspose.Words
{
    public enum LoadFormat { Auto, Html }
    public enum SaveFormat { Doc, Docx, Odt, Pdf, Html }
    public enum NodeType { Any, Section, Body, Paragraph, Run, Shape }
    public enum PaperSize { A3, A4, A5, B4, B5, Executive, Legal, Letter, Custom }

    public interface IWarningCallback { void Warning(WarningInfo info); }

    public class WarningInfo
    {
        internal WarningInfo(string description) { Description = description; }
        public string Description { get; }
    }

    public class UnsupportedFileFormatException : Exception
    {
        public UnsupportedFileFormatException(string message) : base(message) { }
    }

    /// <summary>An encrypted document without its password or with a wrong one.</summary>
    public class IncorrectPasswordException : Exception
    {
        public IncorrectPasswordException(string message) : base(message) { }
    }

    public class LoadOptions
    {
        public IWarningCallback WarningCallback { get; set; }
        public LoadFormat LoadFormat { get; set; }
        /// <summary>Opens an encrypted DOCX or ODT.</summary>
        public string Password { get; set; }
    }

    public abstract class Node
    {
        public abstract string GetText();
        internal virtual IEnumerable<Node> ChildNodes { get { return Enumerable.Empty<Node>(); } }
    }

    /// <summary>
    /// Only enumeration is offered here, while the NodeCollection of Aspose.Words also has Count
    /// and an indexer by position.
    /// </summary>
    public class NodeCollection : IEnumerable<Node>
    {
        readonly List<Node> nodes;
        internal NodeCollection(List<Node> nodes) { this.nodes = nodes; }
        public IEnumerator<Node> GetEnumerator() { return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Run : Node
    {
        internal string Text;
        internal bool Bold, Italic;
        public override string GetText() { return Text; }
    }

    /// <summary>An inline picture: its bytes, or the address of a picture on the web.</summary>
    public class Shape : Node
    {
        internal byte[] ImageBytes;
        internal string Extension, Url;
        internal int Width, Height;
        public override string GetText() { return ""; }
    }

    public class Paragraph : Node
    {
        internal readonly List<Node> Items = new List<Node>();
        internal override IEnumerable<Node> ChildNodes { get { return Items; } }
        /// <summary>The text of its runs, ending in the paragraph mark.</summary>
        public override string GetText() { return string.Concat(Items.Select(i => i.GetText())) + "\r"; }
    }

    public class Body : Node
    {
        internal readonly List<Paragraph> Paragraphs = new List<Paragraph>();
        internal override IEnumerable<Node> ChildNodes { get { return Paragraphs; } }
        public override string GetText() { return string.Concat(Paragraphs.Select(p => p.GetText())); }
    }

    public class Section : Node
    {
        internal readonly Body Body = new Body();
        public PageSetup PageSetup { get; } = new PageSetup();
        internal override IEnumerable<Node> ChildNodes { get { yield return Body; } }
        public override string GetText() { return Body.GetText(); }
    }

    /// <summary>Sizes in points, as in Aspose; a new document is A4 with 2.5 cm margins.</summary>
    public class PageSetup
    {
        PaperSize paperSize;
        public PageSetup() { TopMargin = BottomMargin = LeftMargin = RightMargin = 70.85; PaperSize = PaperSize.A4; }
        public double TopMargin { get; set; }
        public double BottomMargin { get; set; }
        public double LeftMargin { get; set; }
        public double RightMargin { get; set; }
        /// <summary>
        /// Setting PageWidth or PageHeight leaves PaperSize as it was in this stub, while in
        /// Aspose.Words PaperSize then follows the new size and becomes Custom when no standard
        /// size matches.
        /// </summary>
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
        /// <summary>Sets the page size in points; Custom keeps the width and height given.</summary>
        public PaperSize PaperSize
        {
            get { return paperSize; }
            set
            {
                paperSize = value;
                double[] size = null;
                switch (value)
                {
                    case PaperSize.A3: size = new[] { 841.9, 1190.55 }; break;
                    case PaperSize.A4: size = new[] { 595.3, 841.9 }; break;
                    case PaperSize.A5: size = new[] { 419.55, 595.3 }; break;
                    case PaperSize.B4: size = new[] { 728.5, 1031.8 }; break;
                    case PaperSize.B5: size = new[] { 515.9, 728.5 }; break;
                    case PaperSize.Executive: size = new[] { 522.0, 756.0 }; break;
                    case PaperSize.Legal: size = new[] { 612.0, 1008.0 }; break;
                    case PaperSize.Letter: size = new[] { 612.0, 792.0 }; break;
                }
                if (size != null)
                {
                    PageWidth = size[0];
                    PageHeight = size[1];
                }
            }
        }
    }

    public class Document : Node
    {
        readonly Section section = new Section();
        IWarningCallback warningCallback;

        public Document(string fileName, LoadOptions loadOptions) : this(File.ReadAllBytes(fileName), loadOptions, Path.GetDirectoryName(Path.GetFullPath(fileName))) { }

        public Document(Stream stream, LoadOptions loadOptions) : this(ReadAll(stream), loadOptions, null) { }

        Document(byte[] data, LoadOptions loadOptions, string folder)
        {
            warningCallback = loadOptions.WarningCallback;
            WordsReader.Read(this, Decryption.Open(data, loadOptions.Password), loadOptions.LoadFormat, folder);
        }

        static byte[] ReadAll(Stream stream)
        {
            MemoryStream copy = new MemoryStream();
            stream.CopyTo(copy);
            return copy.ToArray();
        }

        public Section FirstSection { get { return section; } }
        public ViewOptions ViewOptions { get; } = new ViewOptions();
        internal List<Paragraph> Paragraphs { get { return section.Body.Paragraphs; } }
        internal override IEnumerable<Node> ChildNodes { get { yield return section; } }
        public override string GetText() { return section.GetText(); }

        /// <summary>Every node under the document in document order, or those of one type.</summary>
        public NodeCollection GetChildNodes(NodeType nodeType, bool isDeep)
        {
            List<Node> found = new List<Node>();
            Collect(this, nodeType, isDeep, found);
            return new NodeCollection(found);
        }

        static void Collect(Node parent, NodeType nodeType, bool isDeep, List<Node> found)
        {
            foreach (Node child in parent.ChildNodes)
            {
                if (nodeType == NodeType.Any || child.GetType().Name == nodeType.ToString())
                    found.Add(child);
                if (isDeep)
                    Collect(child, nodeType, true, found);
            }
        }

        internal void Warn(string description)
        {
            if (warningCallback != null)
                warningCallback.Warning(new WarningInfo(description));
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            Save(fileName, saveFormat == SaveFormat.Html ? new HtmlSaveOptions() : new SaveOptions(saveFormat));
        }

        public void Save(string fileName, SaveOptions saveOptions)
        {
            WordsWriter.Write(this, fileName, saveOptions);
        }
    }
}

namespace Aspose.Words.Settings
{
    public enum ViewType { None, Reading, PageLayout, Outline, Normal, Web }
    public class ViewOptions { public ViewType ViewType { get; set; } }
}

namespace Aspose.Words.Saving
{
    public class SaveOptions
    {
        internal SaveOptions(SaveFormat saveFormat) { SaveFormat = saveFormat; }
        internal SaveFormat SaveFormat { get; }
        public string TempFolder { get; set; }
    }

    public class PdfSaveOptions : SaveOptions { public PdfSaveOptions() : base(SaveFormat.Pdf) { } }
    public class OoxmlSaveOptions : SaveOptions { public OoxmlSaveOptions(SaveFormat saveFormat) : base(saveFormat) { } }
    public class DocSaveOptions : SaveOptions { public DocSaveOptions(SaveFormat saveFormat) : base(saveFormat) { } }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions() : base(SaveFormat.Html) { }
        public IImageSavingCallback ImageSavingCallback { get; set; }
        public IDocumentPartSavingCallback DocumentPartSavingCallback { get; set; }
        /// <summary>Where images are saved; by default beside the HTML file.</summary>
        public string ImagesFolder { get; set; }
    }

    public interface IImageSavingCallback { void ImageSaving(ImageSavingArgs args); }
    public interface IDocumentPartSavingCallback { void DocumentPartSaving(DocumentPartSavingArgs args); }

    public class ImageSavingArgs
    {
        internal ImageSavingArgs(string imageFileName) { ImageFileName = imageFileName; }
        public string ImageFileName { get; }
    }

    public class DocumentPartSavingArgs { internal DocumentPartSavingArgs() { } }
}

namespace Aspose.Words.Fonts
{
    public enum FontSourceType { FolderFontSource }

    public abstract class FontSourceBase { public abstract FontSourceType Type { get; } }

    public class FolderFontSource : FontSourceBase
    {
        /// <summary>
        /// The scanSubfolders argument is ignored in this stub, unlike Aspose.Words, which keeps it
        /// and also searches the folder's subfolders for fonts when it is true.
        /// </summary>
        public FolderFontSource(string folderPath, bool scanSubfolders) { FolderPath = folderPath; }
        public string FolderPath { get; }
        public override FontSourceType Type { get { return FontSourceType.FolderFontSource; } }
    }

    /// <summary>Font settings for every document; the stand-in's PDF uses a base-14 font.</summary>
    public static class FontSettings
    {
        static FontSourceBase[] sources = new FontSourceBase[0];
        public static string DefaultFontName { get; set; }
        public static void SetFontsFolder(string fontFolder, bool recursive) { sources = new FontSourceBase[] { new FolderFontSource(fontFolder, recursive) }; }
        public static FontSourceBase[] GetFontsSources() { return (FontSourceBase[])sources.Clone(); }
    }
}
