/*
 * Loads an HTML file into an Aspose.Words document, sets up the first section's page from the
 * default printer, and saves the document as PDF, HTML, ODT, DOCX or DOC. Progress has two steps:
 * one after loading and one after saving. Read and save errors go to callback.exception and the
 * method returns. Success reports the output path and status 0, while a failure that reaches the
 * outer catch gives status 1.
 */
using System;
using System.IO;
using Aspose.Words;
using Aspose.Words.Saving;
using Aspose.Words.Fonts;
using Aspose.Words.Settings;
using System.Globalization;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
	public class RENVETIXWordWriter : RENVETIXWriter
	{


		public RENVETIXWordWriter (ConverterCallback c)
		{
			callback = c;
		}

		/// <summary>
		/// The type argument picks the save format; any value without its own branch, such as
		/// REPORTDOC, is saved as .doc.
		/// </summary>
		public void exportWord(String infile, String outfile, RENVETIXDocFormats type) {
			if (callback != null)
				callback.setMaxProgress (2);

			try {
				Stream docStream = File.OpenRead (infile);
				LoadOptions loadOptions = new LoadOptions ();
				loadOptions.LoadFormat = LoadFormat.Html;
				Document doc = null;
				try {
					// If loading fails, the stream is closed and the method returns after
					// reporting an exception, without sending a status.
					doc = new Document (docStream, loadOptions);
				} catch (Exception) {
					string em = "Unable to read document:" + infile;
					if (callback != null)
						callback.exception (Exceptions.INVALIDCODESNAPPROJECT, em);
					else
						Console.WriteLine (em);
					docStream.Close ();
					return;
				}
					
				if (callback != null) {
					callback.done (1);
				}
				// Important to close the source stream.
				docStream.Close ();


				// Only the first section's page setup is changed; any later sections keep what the
				// HTML import gave them.
				Aspose.Words.Section aspSection = doc.FirstSection;

				if (aspSection != null) {

					// These 2 cm margins and A4 are the fallback values; the printer block below
					// overwrites them when a default printer is available.
					Aspose.Words.PageSetup pageSetup = aspSection.PageSetup;
					pageSetup.TopMargin = 56.6929134; //2cm
					pageSetup.BottomMargin = 56.6929134; //2cm
					pageSetup.LeftMargin = 56.6929134; //2cm
					pageSetup.RightMargin = 56.6929134; //2cm
					pageSetup.PaperSize = PaperSize.A4; //default value

					using (System.Drawing.Printing.PrintDocument pd = new System.Drawing.Printing.PrintDocument ()) {

						System.Drawing.Printing.PrinterSettings printerSettings = pd.PrinterSettings;
						// The PageSettings are built from the default printer's settings, so its
						// paper and margins are used.
						System.Drawing.Printing.PageSettings pageSettings = new System.Drawing.Printing.PageSettings (printerSettings);

						try {
							if (pageSettings.PaperSize.PaperName.Equals ("A3"))
								pageSetup.PaperSize = PaperSize.A3;
							else if (pageSettings.PaperSize.PaperName.Equals ("A4"))
								pageSetup.PaperSize = PaperSize.A4;
							else if (pageSettings.PaperSize.PaperName.Equals ("A5"))
								pageSetup.PaperSize = PaperSize.A5;
							else if (pageSettings.PaperSize.PaperName.Equals ("B4"))
								pageSetup.PaperSize = PaperSize.B4;
							else if (pageSettings.PaperSize.PaperName.Equals ("B5"))
								pageSetup.PaperSize = PaperSize.B5;
							else if (pageSettings.PaperSize.PaperName.Equals ("Executive"))
								pageSetup.PaperSize = PaperSize.Executive;
							else if (pageSettings.PaperSize.PaperName.Equals ("Legal"))
								pageSetup.PaperSize = PaperSize.Legal;
							else if (pageSettings.PaperSize.PaperName.Equals ("Letter"))
								pageSetup.PaperSize = PaperSize.Letter;
							else {
								pageSetup.PaperSize = PaperSize.Custom;
								// System.Drawing gives sizes in hundredths of an inch and Aspose
								// uses points. Example: a width of 850 is 8.5 inches, which is 612
								// points.
								pageSetup.PageWidth = (((pageSettings.PaperSize.Width) / 100.0) * 72.0);
								pageSetup.PageHeight = (((pageSettings.PaperSize.Height) / 100.0) * 72.0);
							}


							// Margins use the same units. Example: 100, which is one inch, becomes
							// 72 points.
							pageSetup.TopMargin = (pageSettings.Margins.Top / 100.0) * 72.0;
							pageSetup.BottomMargin = (pageSettings.Margins.Bottom / 100.0) * 72.0;
							pageSetup.LeftMargin = (pageSettings.Margins.Left / 100.0) * 72.0;
							pageSetup.RightMargin = (pageSettings.Margins.Right / 100.0) * 72.0;
						} 
						catch (System.Drawing.Printing.InvalidPrinterException) {
							// Ignore any issue this code has with printers and pick the paper size by region. This can happen when the environment has no printer.
							RegionInfo myRI1 = RegionInfo.CurrentRegion;
							// The region is matched by English name, so only these three countries
							// get Letter paper.
							if (myRI1.EnglishName == "United States" || myRI1.EnglishName == "Canada" || myRI1.EnglishName == "Mexico")
								pageSetup.PaperSize = PaperSize.Letter;
							else
								pageSetup.PaperSize = PaperSize.A4;
							
						}
					}
				}

				try {
					//try to solve font embedding problems on Mac when converting from .docx to .pdf
					if (type == RENVETIXDocFormats.REPORTPDF) { //pdf
						// Fonts are taken from that folder without searching subfolders.
						FontSettings.SetFontsFolder ("/Library/Fonts/", false);
						FontSettings.DefaultFontName = "Helvetica";

						PdfSaveOptions pdfOptions = new PdfSaveOptions ();
						doc.Save (outfile, pdfOptions);
					} else if (type == RENVETIXDocFormats.REPORTHTML) { //html
						HtmlSaveOptions htmlOptions = new HtmlSaveOptions();
						doc.Save(outfile, htmlOptions);
					} else if (type == RENVETIXDocFormats.REPORTOPENOFFICE) { //open office text document
						doc.Save(outfile, SaveFormat.Odt);
					} else if (type == RENVETIXDocFormats.REPORTDOCX) { //word 2007-2010 doc
						OoxmlSaveOptions opts = new OoxmlSaveOptions (SaveFormat.Docx);
						opts.TempFolder = Path.GetTempPath ();

						// The document is set to open in page layout view in Word.
						doc.ViewOptions.ViewType = Aspose.Words.Settings.ViewType.PageLayout;
						doc.Save(outfile, opts);
					} else { //default version .doc
						DocSaveOptions opts = new DocSaveOptions (SaveFormat.Doc);
						opts.TempFolder = Path.GetTempPath ();
						doc.ViewOptions.ViewType = Aspose.Words.Settings.ViewType.PageLayout;
						doc.Save (outfile, opts);
					}
				}
				catch(OutOfMemoryException) {
					if (callback != null)
						callback.exception (Exceptions.OUTOFMEMORY);
					else
						Console.WriteLine("Out Of Memory exception");

					return;
				}
				catch(IOException ioe) {
					if(callback != null)
						callback.exception (Exceptions.ERROR, ioe.Message);
					else
						Console.WriteLine(ioe.Message);
					return;
				}
				catch(Exception) {
					string em = "Unable to save document:" + outfile;
					if(callback != null)
						callback.exception (Exceptions.INVALIDCODESNAPPROJECT, em);
					else
						Console.WriteLine(em);
					return;
				}
				if (callback != null) {
					callback.done (1);
					callback.url (outfile);
					callback.status (0);
				}
			} catch (Exception e) {
				Console.WriteLine ("exceptionInfo: couldn't open xml file:");
				Console.WriteLine ("exception message " + e.Message);

				if (callback != null)
					callback.status (1);
			}
		}
	}
}
