/*
 * Turns an SSDF4 transcription document into the XML and HTML pair written by
 * SSDF4TranscriptionToXML. convert first scans the raw file text for a media file URL, then loads
 * the file with Aspose.Words and walks every Run. Each Run is split at its last two '#' characters
 * into a time code, the text before it and any untimed text after it. After export it reports the
 * XML path and status 0 to the receiver given to the constructor, if there is one.
 */
using System;
using System.Linq;
using System.Text;
using Aspose.Words;
using System.IO;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class SSDF4Converter : GarsaNo
    {

        enum ParserStates { NOTHINGSTATE, TIMECODESTATE, STRINGSTATE };

        private ConverterCallback callbackReceiver;

        /// <summary>
        /// The base constructor has already licensed the Aspose libraries. This receiver is
        /// separate from the inherited callback field.
        /// </summary>
        public SSDF4Converter(ConverterCallback c)
        {
            callbackReceiver = c;
        }

        
        public void convert(string infilePath, string outfilePath)
        {
            ParserStates actstate = ParserStates.NOTHINGSTATE;

            CallbackHandler callback = new CallbackHandler();
            LoadOptions loadOptions = new LoadOptions();
            loadOptions.WarningCallback = callback;
            SSDF4TranscriptionToXML trans = new SSDF4TranscriptionToXML();

            // An empty result means no URL was found, so mediaFile stays null and export omits the
            // mediaFile element.
            string fileUrl = findMediaFileUrl(infilePath);
            if (fileUrl != null && fileUrl.Length > 0)
            {
                trans.mediaFile = fileUrl;
            }

            // 		line 0     			// doc
            //		line 1     			// body
            //      line 2                  // Run
            //      line 3                  // text2 :  #02#verstanden
            //      line 4                  // Run
            //      line 5                  // text2 :  #05#echt gefaehrliche
            //      line 6                  // Text2.2 :  taeuschend lebensecht

            Document doc = new Document(infilePath, loadOptions);
            NodeCollection nodes = doc.GetChildNodes(NodeType.Any, true);

            char myChar;
            StringBuilder sbTimeCode;
            StringBuilder sbText;

            // Nodes other than Run are only printed to the console; they add no text.
            foreach (Node child in nodes)
            {
                Console.WriteLine(child.GetType() + " " + child.GetText());
                if (child is Run)
                {
                    actstate = ParserStates.NOTHINGSTATE;
                    string text = child.GetText();
                    sbTimeCode = new StringBuilder("");
                    sbText = new StringBuilder("");
                    int hashIndex;
                    // Scans backwards. The first '#' met starts the time code state and the second
                    // one stops the scan, leaving hashIndex at the opening '#'. With fewer than
                    // two '#', hashIndex ends at -1.
                    for (hashIndex = text.Length-1; hashIndex > -1; hashIndex--){
                        myChar = text[hashIndex];
                        if (myChar == '#')
                        {
                            if (actstate == ParserStates.NOTHINGSTATE)
                            {
                                actstate = ParserStates.TIMECODESTATE;
                            }
                            else
                            {
                                actstate = ParserStates.STRINGSTATE;
                                break;
                            }
                        }
                    }
                    // For "#02#verstanden", hashIndex is 0, so time code "02" is stored with empty
                    // text and "verstanden" follows as a separate untimed entry.
                    if (hashIndex > -1)
                    {
                        sbText.Append(text.Substring(0, hashIndex));
                        // The time code is what stands between the two '#': for "ab#05#x", hashIndex
                        // 2 gives time code "05" and text "ab", and "x" follows as untimed text.
                        int closingIndex = text.IndexOf('#', hashIndex+1);
                        sbTimeCode.Append(text.Substring(hashIndex+1, closingIndex - hashIndex - 1));
                        trans.addTimeCode(sbTimeCode.ToString(), sbText.ToString());
                        if (closingIndex < text.Length - 1)
                            trans.addText(text.Substring(closingIndex + 1));
                    }
                    else
                    {
                        trans.addText(text);
                    }
                }
            }

            string outfilename = outfilePath;

            trans.export(outfilename);

            if (callbackReceiver != null)
            {
                // sending back the file url
                callbackReceiver.url(outfilename + ".xml");

                // Status 0 is sent only after export has written both files.
                callbackReceiver.status(0);
            }
        }

        private string findMediaFileUrl(string infilePath)
        {
            StringBuilder fileBuilder = new StringBuilder();
            // stuff we look for
            string fileTag = "file://";

            // helpers
            bool isAfterTag = false;
            int actCharOfTag = 0;

            // get file
            String text = File.ReadAllText(infilePath, System.Text.Encoding.Default);

            // find the media file
            char midlech = (char) 0;
            int length = text.Length;
            int i;
            for (i = 0; i < length; i++)
            {
                midlech = text[i];
                // get the beginning of the fileurl
                if (!isAfterTag)
                {
                    if (fileTag[actCharOfTag] == midlech)
                    {
                        actCharOfTag++;
                        if (actCharOfTag == 7)
                        {
                            isAfterTag = true;
                        }
                    }
                    else
                    {
                        actCharOfTag = 0;
                    }
                }
                // append the chars to the string
                else
                {
                    if (midlech == ',')
                    {
                        break;
                    }
                    else
                    {
                        fileBuilder.Append(midlech);
                    }
                }
            }
            return fileBuilder.ToString();
        }

    }
}
