/*
 * Writes a collected transcription to disk. writeXML produces a single XML file of time-coded and
 * plain text. export instead writes the text as HTML paragraphs to filename.html and an XML index
 * to filename.xml. The index names the HTML file and gives each time code its character position
 * in the text. export then hands the HTML to HtmlConverter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class SSDF4TranscriptionToXML : SSDF4Transcription
    {
        /// <summary>
        /// The base constructor already called init, so this second call resets to the same empty
        /// state.
        /// </summary>
        public SSDF4TranscriptionToXML()
        {
            init();
        }

        public void writeXML(string fileName)
        {
            StringBuilder xmlBuilder = new StringBuilder();
            xmlBuilder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<ADoc>\n");

            if (mediaFile != null)
            {
                xmlBuilder.Append("<mediaFile>");
                // UrlEncode encodes characters such as '/' and spaces, so readers must URL-decode
                // the media path.
                xmlBuilder.Append(System.Net.WebUtility.UrlEncode(mediaFile));
                xmlBuilder.Append("</mediaFile>\n");
            }

            foreach (Tuple<String, String> TCT in timeCodes)
            {
                if (TCT.Item1 != null)
                {
                    xmlBuilder.Append("<timeCode time='");
                    xmlBuilder.Append(TCT.Item1);
                    xmlBuilder.Append("'>");
                    xmlBuilder.Append(System.Net.WebUtility.HtmlEncode(TCT.Item2));
                    xmlBuilder.Append("</timeCode>\n");

                }
                else
                {
                    xmlBuilder.Append(System.Net.WebUtility.HtmlEncode(TCT.Item2));                    
                    xmlBuilder.Append("\n");
                }
                
            }

            xmlBuilder.Append("</ADoc>");
            System.IO.File.WriteAllText(fileName, xmlBuilder.ToString());
        }

        public void export(string filename)
        {
            StringBuilder xmlBuilder = new StringBuilder();
            xmlBuilder.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<ADoc>\n");

            if (mediaFile != null)
            {
                xmlBuilder.Append("<mediaFile>");
                xmlBuilder.Append(System.Net.WebUtility.UrlEncode(mediaFile));
                xmlBuilder.Append("</mediaFile>\n");
            }

            xmlBuilder.Append("<textFile>");
            xmlBuilder.Append(System.Net.WebUtility.UrlEncode(filename+".html"));
            xmlBuilder.Append("</textFile>\n");

            // building  html file
            StringBuilder htmlBuilder = new StringBuilder();
            string htmlheaders = "<html>\n<head>\n<title></title>\n</head>\n<body style=\"font-family: sans-serif; font-size:10pt;\">";
            htmlBuilder.Append(htmlheaders);
            // position in the text
            int pos = 0;
            // Every entry becomes one HTML paragraph, timed or not, in list order, so positions
            // stay aligned with the paragraphs.
            foreach (Tuple<String, String> TCT in timeCodes)
            {
                htmlBuilder.Append("<p>");
                htmlBuilder.Append(System.Net.WebUtility.HtmlEncode(TCT.Item2));
                htmlBuilder.Append("</p>\n");
                // pos is cumulative over all entries, including the current one, so a time code's
                // textposition marks the end of its own text. For example, untimed "ab" followed
                // by time code "05" with "cde" gives textposition 5. It counts text elements of
                // the raw text, not HTML-encoded characters or tags.
                StringInfo strInfo = new StringInfo(TCT.Item2);

                // update pos in the html text, mind the umlauts which are encoded with two chars
                pos += strInfo.LengthInTextElements;                    

                // building xml file
                if (TCT.Item1 != null)
                {
                    xmlBuilder.Append("<timeCode time='");
                    xmlBuilder.Append(TCT.Item1);
                    xmlBuilder.Append("' textposition='");
                    xmlBuilder.Append(pos);
                    xmlBuilder.Append("'>");
                    xmlBuilder.Append(System.Net.WebUtility.HtmlEncode(TCT.Item2));
                    xmlBuilder.Append("</timeCode>\n");

                }
                else
                {
                    xmlBuilder.Append(System.Net.WebUtility.HtmlEncode(TCT.Item2));
                    xmlBuilder.Append("\n");
                }
                
            }

            xmlBuilder.Append("</ADoc>");
            // The XML is written before the HTML file it names; both overwrite existing files of
            // the same names.
            System.IO.File.WriteAllText(filename + ".xml", xmlBuilder.ToString());
            htmlBuilder.Append("</body></html>");
            System.IO.File.WriteAllText(filename + ".html", htmlBuilder.ToString());


            // internal test: convert it again
            HtmlConverter hc = new HtmlConverter();
            // Runs after the HTML file is written, passing its path and an empty second argument.
            hc.processResult(filename + ".html", "");
        }
    }
}
