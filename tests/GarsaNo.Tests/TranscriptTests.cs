/*
 * Converts an RTF transcript with inline #time# markers into an ADoc XML index and an HTML text,
 * and checks both outputs exactly. A second test builds an SSDF4TranscriptionToXML by hand and
 * checks that writeXML leaves out the textFile element and textposition attributes when the object
 * is built by hand.
 */
using System.IO;
using System.Linq;
using RENVETIX.ElsaTia.AsposeExtensions;
using Xunit;

namespace GarsaNo.Tests
{
    /// <summary>A transcript with #time codes# to the ADoc index and its HTML text.</summary>
    public class TranscriptTests
    {
        [Fact]
        public void TranscriptBecomesAnIndexAndAText()
        {
            string temp = Run.Folder();
            string source = Path.Combine(temp, "talk.rtf");
            // Each \par ends a line. A #..# marker closes the timed text before it, "##" gives an
            // empty time, and the last line has no marker at all.
            File.WriteAllText(source, "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0 Media: file:///media/talk.mp3, recorded\\par Hello there#00:00:05#.\\par Caf\\'e9 talk#00:01:10#\\par Pause##\\par untimed line\\par}");

            string printed = Run.Main(source, temp, "adoc");

            string index = Directory.GetFiles(Run.WorkFolder(temp), "*.xml").Single();
            string text = Path.ChangeExtension(index, null) + ".html";
            Assert.Contains(": url:" + index, printed);
            Assert.Contains(": return: 0", printed);
            // The media path comes from the file URL on the "Media:" line, and its slashes are
            // URL-encoded; "\'e9" becomes the character reference &#233;.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<ADoc>\n<mediaFile>%2Fmedia%2Ftalk.mp3</mediaFile>\n<textFile>" + System.Net.WebUtility.UrlEncode(text) + "</textFile>\n"
                + "Media: file:///media/talk.mp3, recorded\n<timeCode time='00:00:05' textposition='50'>Hello there</timeCode>\n.\n<timeCode time='00:01:10' textposition='60'>Caf&#233; talk</timeCode>\n<timeCode time='' textposition='65'>Pause</timeCode>\nuntimed line\n</ADoc>", File.ReadAllText(index));
            // Every line becomes its own paragraph with a running id, whether or not it carried a
            // time code.
            Assert.Contains("id=\"0\"><p id=\"1\">Media: file:///media/talk.mp3, recorded</p>\n<p id=\"2\">Hello there</p>\n<p id=\"3\">.</p>\n<p id=\"4\">Caf&#233; talk</p>\n<p id=\"5\">Pause</p>\n<p id=\"6\">untimed line</p>", File.ReadAllText(text));
        }

        [Fact]
        public void WriteXmlLeavesOutTextFileAndPositions()
        {
            string file = Path.Combine(Run.Folder(), "index.xml");
            SSDF4TranscriptionToXML transcription = new SSDF4TranscriptionToXML();
            transcription.mediaFile = "/media/a b.mp3";
            // A time code added with addTimeCode is written with its text XML-escaped, as the
            // expected "&lt;this&gt;" shows.
            transcription.addTimeCode("00:02", "said <this>");
            transcription.addText("plain");

            transcription.writeXML(file);

            // UrlEncode turns the space into "+" and the slashes into %2F.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<ADoc>\n<mediaFile>%2Fmedia%2Fa+b.mp3</mediaFile>\n<timeCode time='00:02'>said &lt;this&gt;</timeCode>\nplain\n</ADoc>", File.ReadAllText(file));
        }
    }
}
