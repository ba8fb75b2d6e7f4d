// Stand-in for Aspose.Slides, with the members that GarsaNo calls: a PPTX, or a PowerPoint 97-2003 .ppt
// (the text atoms of its slide list and slide drawings, MS-PPT), is read slide by slide in presentation
// order and saved as a PDF with each slide's paragraphs on a page of its own; pictures are left out, each
// with a warning.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Aspose.Slides.Warnings;
using NPOI.POIFS.FileSystem;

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
        double width = 720, height = 540;

        public Presentation(string file, LoadOptions loadOptions)
        {
            ZipArchive pptx;
            try { pptx = ZipFile.OpenRead(file); }
            catch (InvalidDataException) { ReadPpt(file, loadOptions); return; }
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

        /// <summary>A .ppt: each slide's text in its slide list entry, then in its drawing.</summary>
        void ReadPpt(string file, LoadOptions loadOptions)
        {
            byte[] bytes = File.ReadAllBytes(file);
            DirectoryNode root = bytes.Length > 8 && BitConverter.ToUInt64(bytes, 0) == 0xE11AB1A1E011CFD0 ? new POIFSFileSystem(new MemoryStream(bytes)).Root : null;
            if (root == null || !root.HasEntry("PowerPoint Document"))
                throw new UnsupportedFormatException("Unsupported format: " + file + " is neither a PPTX package nor a PowerPoint 97-2003 file.");
            byte[] data = NPOI.Util.IOUtils.ToByteArray(root.CreateDocumentInputStream("PowerPoint Document"));
            List<List<string>> listed = new List<List<string>>();
            Records(data, 0, data.Length, listed, null, loadOptions);
            for (int i = 0; i < listed.Count && i < slides.Count; i++)
                slides[i].InsertRange(0, listed[i]);
        }

        /// <summary>
        /// The records from p to end: a SlidePersistAtom in the slide list (SlideListWithText, instance 0) starts
        /// a listed slide, a Slide container a drawn one, and text atoms go to the slide they follow or lie in;
        /// masters, notes and their lists are passed over.
        /// </summary>
        void Records(byte[] d, int p, int end, List<List<string>> listed, List<string> text, LoadOptions loadOptions)
        {
            for (int length; p + 8 <= end; p += 8 + length)
            {
                int instance = BitConverter.ToUInt16(d, p) >> 4, type = BitConverter.ToUInt16(d, p + 2);
                length = BitConverter.ToInt32(d, p + 4);
                if (type == 0x03E9)
                {
                    // DocumentAtom: the slide size in master units, 576 an inch
                    width = BitConverter.ToInt32(d, p + 8) / 8.0;
                    height = BitConverter.ToInt32(d, p + 12) / 8.0;
                }
                else if (type == 0x03F3)
                    listed.Add(text = new List<string>());
                else if ((type == 0x0FA0 || type == 0x0FA8) && text != null)
                    text.AddRange((type == 0x0FA0 ? Encoding.Unicode : Encoding.GetEncoding(28591)).GetString(d, p + 8, length).Split('\r'));
                else if (type == 0xF00A && instance == 75 /* a picture frame shape */ && loadOptions.WarningCallback != null)
                    loadOptions.WarningCallback.Warning(new WarningInfo("Left out a picture on slide " + slides.Count + ": the stand-in renders text only."));
                else if (type == 0x03EE)
                {
                    slides.Add(new List<string>());
                    Records(d, p + 8, p + 8 + length, listed, slides[slides.Count - 1], loadOptions);
                }
                else if ((d[p] & 15) == 15 && type != 0x03F8 && type != 0x03F0 && (type != 0x0FF0 || instance == 0))
                    Records(d, p + 8, p + 8 + length, listed, text, loadOptions);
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
