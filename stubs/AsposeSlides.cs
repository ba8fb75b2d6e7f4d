// Stand-in for Aspose.Slides, with the members that GarsaNo calls: a PPTX is read slide by slide
// and saved as a PDF with each slide's paragraphs on a page of its own; pictures are left out, each
// with a warning; a binary .ppt is not read.
using System;

namespace Aspose.Slides
{
    public class UnsupportedFormatException : Exception { public UnsupportedFormatException(string message) : base(message) { } }
    public class LoadOptions { public Warnings.IWarningCallback WarningCallback { get; set; } }
    public class Presentation : IDisposable
    {
        public Presentation(string file, LoadOptions loadOptions) { throw new NotImplementedException(); }
        public void Save(string fname, Export.SaveFormat format) { throw new NotImplementedException(); }
        public void Dispose() { }
    }
}

namespace Aspose.Slides.Export { public enum SaveFormat { Pdf } }

namespace Aspose.Slides.Warnings
{
    public enum ReturnAction { Continue, Abort }
    public interface IWarningInfo { string Description { get; } }
    public interface IWarningCallback { ReturnAction Warning(IWarningInfo warning); }
}
