using System;
namespace Aspose.Words
{
    static class WordsReader { internal static void Read(Document document, byte[] data, LoadFormat loadFormat, string folder) { throw new NotImplementedException(); } }
    static class WordsWriter { internal static void Write(Document document, string fileName, Saving.SaveOptions saveOptions) { throw new NotImplementedException(); } }
}
