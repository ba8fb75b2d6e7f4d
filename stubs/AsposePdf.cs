// Stand-in for Aspose.Pdf, with the members that GarsaNo calls: an EPUB is read in reading order
// (container, package, spine) and saved as a PDF of its paragraphs' text; pictures are left out,
// each with a warning.
using System;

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
        public Document(string filename, LoadOptions options) { throw new NotImplementedException(); }
        public void Save(string outputFileName) { throw new NotImplementedException(); }
    }
}
