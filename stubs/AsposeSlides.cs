// Stand-in for Aspose.Slides, with the members that GarsaNo calls: a PPTX is read slide by slide in
// presentation order and saved as a PDF with each slide's paragraphs on a page of its own; pictures
// are left out, each with a warning; a binary .ppt is not read.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Aspose.Slides.Warnings;

namespace Aspose.Slides
{
    public class UnsupportedFormatException : Exception { public UnsupportedFormatException(string message) : base(message) { } }
    public class LoadOptions { public IWarningCallback WarningCallback { get; set; } }

    public class Presentation : IDisposable
    {
        static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        readonly List<List<string>> slides = new List<List<string>>();
        readonly double width = 720, height = 540;

        public Presentation(string file, LoadOptions loadOptions)
        {
            ZipArchive pptx;
            try { pptx = ZipFile.OpenRead(file); }
            catch (InvalidDataException) { throw new UnsupportedFormatException("Unsupported format: the stand-in reads PPTX, not binary .ppt."); }
            using (pptx)
            {
                XDocument presentation = Words.WordsReader.Part(pptx, "ppt/presentation.xml");
                XDocument relations = Words.WordsReader.Part(pptx, "ppt/_rels/presentation.xml.rels");
                if (presentation == null || relations == null)
                    throw new UnsupportedFormatException("Unsupported format: " + file + " is no PPTX package.");
                XElement size = presentation.Root.Element(P + "sldSz");
                if (size != null)
                {
                    width = (long)size.Attribute("cx") / 12700.0;
                    height = (long)size.Attribute("cy") / 12700.0;
                }
                foreach (XElement slideId in presentation.Descendants(P + "sldId"))
                {
                    string target = relations.Root.Elements().First(e => (string)e.Attribute("Id") == (string)slideId.Attribute(R + "id")).Attribute("Target").Value;
                    XDocument slide = Words.WordsReader.Part(pptx, "ppt/" + target.TrimStart('/').Replace("ppt/", ""));
                    foreach (XElement picture in slide.Descendants(P + "pic"))
                        if (loadOptions.WarningCallback != null)
                            loadOptions.WarningCallback.Warning(new WarningInfo("Left out a picture on slide " + (slides.Count + 1) + ": the stand-in renders text only."));
                    slides.Add(slide.Descendants(A + "p").Select(p => string.Concat(p.Descendants(A + "t").Select(t => t.Value))).ToList());
                }
            }
        }

        /// <summary>Each slide on a page of the slide's size, with half-inch margins.</summary>
        public void Save(string fname, Export.SaveFormat format)
        {
            PdfWriter.Write(fname, slides, width, height, 36, 36, 36, 36);
        }

        public void Dispose() { }

        class WarningInfo : IWarningInfo
        {
            internal WarningInfo(string description) { Description = description; }
            public string Description { get; }
        }
    }
}

namespace Aspose.Slides.Export { public enum SaveFormat { Pdf } }

namespace Aspose.Slides.Warnings
{
    public enum ReturnAction { Continue, Abort }
    public interface IWarningInfo { string Description { get; } }
    public interface IWarningCallback { ReturnAction Warning(IWarningInfo warning); }
}
