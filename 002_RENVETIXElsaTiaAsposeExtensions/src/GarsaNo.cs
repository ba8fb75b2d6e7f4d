/*
 * Base for the converters. Constructing it licenses five Aspose libraries (Cells, Words, Pdf,
 * Slides, Imaging) from one license file and logs three version numbers. saveEmpty writes a fixed
 * placeholder HTML page. Subclasses and callers set the callback and password fields.
 */
using System;
using Aspose.Cells;
using Aspose.Words;
using Aspose.Slides;
using Aspose.Imaging;
using Aspose.Pdf;
using Aspose.Words.Fonts;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class GarsaNo
    {
        protected ConverterCallback callback = null;
        public String password = null;

        public GarsaNo() {
            init();
        }
        
        /// <summary>
        /// Runs from the base constructor, so an override executes before any derived constructor
        /// body and must not rely on fields that body sets. After licensing it clears password.
        /// </summary>
        protected virtual void init(){
            // activate the relevant licenses
            
            // cells
            Aspose.Cells.License cellslicense = new Aspose.Cells.License();
            cellslicense.SetLicense("Aspose.Total.lic");
                  
            // words
            Aspose.Words.License license = new Aspose.Words.License();
            license.SetLicense("Aspose.Total.lic");
            Helper.Log("aspose words version: " + Aspose.Words.BuildVersionInfo.Version);


            // pdf
            Aspose.Pdf.License pdflicense = new Aspose.Pdf.License();
            pdflicense.SetLicense("Aspose.Total.lic");

            // slides
            Aspose.Slides.License slideslicense = new Aspose.Slides.License();
            slideslicense.SetLicense("Aspose.Total.lic");
            Helper.Log("aspose slides version: " + Aspose.Slides.BuildVersionInfo.FileVersion);

            // Imaging
            Aspose.Imaging.License imglicense = new Aspose.Imaging.License();
            imglicense.SetLicense("Aspose.Total.lic");
            Helper.Log("aspose imaging version: " + Aspose.Imaging.BuildVersionInfo.FileVersion);

            password = null;
        }

        /// <summary>
        /// The numbered pages' head, up to the body's start tag, which has id 0.
        /// </summary>
        protected const String emptyPageHead = "<html>\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n<meta http-equiv=\"Content-Style-Type\" content=\"text/css\" />\n" + // yes this really needs to be done!
                "<style type='text/css'>\np {\nmargin-top: 0;\nmargin-bottom: 0;\n}\n.pre-ws {\nwhite-space:pre-wrap;\n}\n</style>\n" +
                "<title>ElsaTia</title>\n</head>\n" + 
                "<body style=\"white-space:pre-wrap\" id=\"0\">"; // yes this really needs to be done!

        /// <summary>
        /// Writes emptyPageHead, then one empty paragraph holding a span with a line break,
        /// numbered 1, 2 and 3 after the body's id 0. Any existing outfile is overwritten.
        /// </summary>
        public void saveEmpty(String outfile)
        {
            String stuff = emptyPageHead +
                "<p id=\"1\">"+
                "<span id=\"2\">"+
                "<br id=\"3\"/>"+
                "</span>"+
                "</p>"+
                "</body></html>";
        
            System.IO.File.WriteAllText(outfile, stuff);
        }
        
    }
}
