// Part of the stand-ins: the small PDF writer that the Aspose.Words, Aspose.Pdf and Aspose.Slides
// stand-ins share. It writes text only, in Helvetica (a base-14 font) with WinAnsiEncoding, so
// Latin text beyond ASCII is kept; lines are wrapped to the page and pages added as they fill.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Aspose
{
    static class PdfWriter
    {
        const double FontSize = 11, Leading = 14;

        // Helvetica's widths of the characters from space to tilde, in thousandths of the font size.
        static readonly short[] widths = {
            278, 278, 355, 556, 556, 889, 667, 191, 333, 333, 389, 584, 278, 333, 278, 278, 556, 556, 556, 556,
            556, 556, 556, 556, 556, 556, 278, 278, 584, 584, 584, 556, 1015, 667, 667, 722, 722, 667, 611, 778,
            722, 278, 500, 667, 556, 833, 722, 778, 667, 778, 722, 667, 611, 722, 667, 944, 667, 667, 611, 278,
            278, 278, 469, 556, 333, 556, 556, 500, 556, 556, 278, 556, 556, 222, 222, 500, 222, 833, 556, 556,
            556, 556, 333, 500, 278, 556, 500, 722, 500, 500, 500, 334, 260, 334, 584 };

        /// <summary>
        /// Each section starts on a new page and its paragraphs flow over as many pages as they
        /// need; sizes are in points.
        /// </summary>
        internal static void Write(string fileName, IEnumerable<IEnumerable<string>> sections, double width, double height, double top, double right, double bottom, double left)
        {
            List<StringBuilder> pages = new List<StringBuilder>();
            double y = 0;
            foreach (IEnumerable<string> section in sections)
            {
                pages.Add(new StringBuilder());
                y = height - top;
                foreach (string line in section.SelectMany(paragraph => Wrap(paragraph, width - left - right)))
                {
                    if (y - Leading < bottom)
                    {
                        pages.Add(new StringBuilder());
                        y = height - top;
                    }
                    y -= Leading;
                    pages[pages.Count - 1].AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1:0.##} {2:0.##} Td ({3}) Tj ET\n", FontSize, left, y, Escape(line));
                }
            }
            if (pages.Count == 0)
                pages.Add(new StringBuilder());

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            List<string> objects = new List<string> {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            for (int i = 0; i < pages.Count; i++)
            {
                objects.Add(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R >> >> /Contents {2} 0 R >>", width, height, 5 + 2 * i));
                objects.Add("<< /Length " + pages[i].Length + " >>\nstream\n" + pages[i] + "\nendstream");
            }
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            File.WriteAllText(fileName, pdf.ToString(), Encoding.ASCII);
        }

        static double Measure(string text)
        {
            return text.Sum(c => c >= ' ' && c <= '~' ? widths[c - ' '] : 556) * FontSize / 1000;
        }

        /// <summary>The paragraph's lines: each newline ends one, and words move on where a line is full.</summary>
        static IEnumerable<string> Wrap(string paragraph, double room)
        {
            foreach (string hardLine in paragraph.Split('\n'))
            {
                string line = "";
                foreach (string word in hardLine.Split(' '))
                {
                    if (line.Length > 0 && Measure(line + " " + word) > room)
                    {
                        yield return line;
                        line = word;
                    }
                    else
                        line = line.Length == 0 ? word : line + " " + word;
                }
                yield return line;
            }
        }

        /// <summary>The text in WinAnsiEncoding as a PDF string: parentheses and backslashes escaped, other bytes outside ASCII in octal.</summary>
        static string Escape(string text)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (byte b in Encoding.GetEncoding(1252).GetBytes(text))
            {
                if (b == '(' || b == ')' || b == '\\')
                    escaped.Append('\\').Append((char)b);
                else if (b < 32 || b > 126)
                    escaped.Append('\\').Append(System.Convert.ToString(b, 8).PadLeft(3, '0'));
                else
                    escaped.Append((char)b);
            }
            return escaped.ToString();
        }
    }
}
