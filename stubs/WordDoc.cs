// Part of the Aspose.Words stand-in: reads the main text of a Word 97-2003 .doc (MS-DOC) into paragraphs,
// the compound file opened by NPOI's POIFS. Its formatting and pictures are left out with a warning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NPOI.POIFS.FileSystem;
using NPOI.Util;

namespace Aspose.Words
{
    static class WordDoc
    {
        internal static void Read(Document document, byte[] data)
        {
            POIFSFileSystem file;
            byte[] word;
            try
            {
                file = new POIFSFileSystem(new MemoryStream(data));
                word = IOUtils.ToByteArray(file.CreateDocumentInputStream("WordDocument"));
            }
            catch (Exception e)
            {
                throw new UnsupportedFileFormatException("Unknown file format: a compound file that holds no Word document (" + e.Message + ").");
            }
            // The FIB: FibBase (flags at 10: fEncrypted 0x100, fWhichTblStm 0x200), csw and FibRgW97, cslw and FibRgLw97
            // (ccpText at 12), cbRgFcLcb and FibRgFcLcb97 (fcClx its 34th pair). Word 6 and 95 wrote nFib below 106.
            int flags = BitConverter.ToUInt16(word, 10), rgLw = 36 + BitConverter.ToUInt16(word, 32) * 2;
            if (BitConverter.ToUInt16(word, 0) != 0xA5EC || BitConverter.ToUInt16(word, 2) < 106 || (flags & 0x100) != 0)
                throw new UnsupportedFileFormatException("Unknown file format: the stand-in reads no encrypted .doc and none older than Word 97.");
            byte[] table = IOUtils.ToByteArray(file.CreateDocumentInputStream((flags & 0x200) != 0 ? "1Table" : "0Table"));
            int ccpText = BitConverter.ToInt32(word, rgLw + 12), at = BitConverter.ToInt32(word, rgLw + BitConverter.ToUInt16(word, rgLw - 2) * 4 + 2 + 33 * 8);
            // The CLX: Prc entries (1, cbGrpprl, grpprl), then the Pcdt (2, lcb, PlcPcd: n + 1 CPs and n 8-byte Pcds).
            while (table[at] == 1)
                at += 3 + BitConverter.ToInt16(table, at + 1);
            int count = (BitConverter.ToInt32(table, at + 1) - 4) / 12, cps = at + 5;
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < count && text.Length < ccpText; i++)
            {
                int length = BitConverter.ToInt32(table, cps + i * 4 + 4) - BitConverter.ToInt32(table, cps + i * 4);
                uint fc = BitConverter.ToUInt32(table, cps + (count + 1) * 4 + i * 8 + 2);
                text.Append((fc & 0x40000000) != 0 ? Encoding.GetEncoding(1252).GetString(word, (int)(fc & 0x3FFFFFFF) / 2, length) : Encoding.Unicode.GetString(word, (int)fc, length * 2));
            }
            document.Warn("Read only the text of a Word 97-2003 .doc: its formatting and pictures are left out.");
            StringBuilder paragraph = new StringBuilder();
            Action end = () =>
            {
                Paragraph added = new Paragraph();
                if (paragraph.Length > 0)
                    added.Items.Add(new Run { Text = paragraph.ToString() });
                document.Paragraphs.Add(added);
                paragraph.Clear();
            };
            Stack<bool> fields = new Stack<bool>();   // for each open field: whether its instruction is being read
            foreach (char c in text.ToString(0, Math.Min(ccpText, text.Length)))
            {
                if (c == '\x13')
                    fields.Push(true);
                else if (c == '\x14' && fields.Count > 0)
                {
                    fields.Pop();
                    fields.Push(false);
                }
                else if (c == '\x15' && fields.Count > 0)
                    fields.Pop();
                else if (fields.Contains(true))
                    continue;
                // a paragraph mark; a cell mark or section break ends a paragraph that holds text (a row's end mark gives none)
                else if (c == '\r' || (c == '\x07' || c == '\x0C') && paragraph.Length > 0)
                    end();
                else if (c >= ' ' || c == '\t' || c == '\v')
                    paragraph.Append(c);
            }
            if (paragraph.Length > 0)
                end();
        }
    }
}
