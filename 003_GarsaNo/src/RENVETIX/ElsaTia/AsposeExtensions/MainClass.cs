/*
 * Command-line entry point that converts one source document into an output chosen by its
 * arguments. The first argument is the source file and the second a temp directory, and under that
 * directory a fresh work directory named by an uppercase GUID is created for this run. Only when
 * more than two arguments are given does a loop scan every argument for key=value options. These
 * options set the target format, output path, separator, password, log path and encoding. A switch
 * on the target format then passes paths and settings to a survey, F4, spreadsheet, word or HTML
 * converter, each built around the same ConverterHandler.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


namespace RENVETIX.ElsaTia.AsposeExtensions
{
    static class MainClass
    {
		/// <summary>
		/// Holds the encoding chosen by an encoding= option and is read only when encodingIsSet is
		/// true.
		/// </summary>
		static Encoding cvsEncoding;
		static bool encodingIsSet;
        static void Main(string[] args)
        {
			// AHTML has no case of its own in the switch below, so a run where no option changes
			// the target format takes the default HTML branch.
			RENVETIXExportFormats targetFormat = RENVETIXExportFormats.AHTML;
			SpreadSheetFormats spreadSheetFormat = SpreadSheetFormats.EXCEL;
			RENVETIXDocFormats docFormat = RENVETIXDocFormats.REPORTDOC;
			string workPath = "";
            string sourceFilepath;
			string outputPath = "";
			string logPath = "";
            if (args.Length > 0)
                sourceFilepath = args[0];
            else
            {
                sourceFilepath = "/Volumes/Projects/elsatiaDoks/not imported/Unitop.odt";
                sourceFilepath = "/Volumes/Projects/elsatiaDoks/1st sem exam review 12-10 B.rtf";
            }
            string tempPath;
            if (args.Length > 1)
            {
                tempPath = args[1];
            }
            else
            {
                tempPath = Path.GetTempPath();
            }
            // Every run gets its own work directory, e.g.
            // <temp>/3F2504E0-4F89-11D3-9A0C-0305E82C3301, so concurrent runs don't share output
            // files.
            workPath = Path.Combine(tempPath, Guid.NewGuid().ToString().ToUpper());
            Directory.CreateDirectory(workPath);
			ConverterHandler cb = new ConverterHandler();
    
            char csvSeparator = ';';
			string password = null;

			// Cleared before parsing so the survey branch applies an encoding only when an
			// encoding= option in this run set one.
			encodingIsSet = false;

            // The loop also visits args[0] and args[1], so the source and temp paths are logged
            // and compared against the options too. When options repeat or conflict, the last one
            // wins; for example, writeExcel=... followed by exportPDF=... ends as REPORTWORD with
            // REPORTPDF.
            if ((args.Length>2))
            {
                //set import format. 
                //Needed for RENVETIXConvert: we may identify the survey format from the passed arguments
                foreach (string arg in args)
                {
					Helper.Log ("arguments: " + arg);

                    if (arg == "survey=;" || arg == "survey")
                    {
                        targetFormat = RENVETIXExportFormats.SURVEY;
                        csvSeparator = ';';
                    }
                    else if (arg == "survey=,")
                    {
                        targetFormat = RENVETIXExportFormats.SURVEY;
                        csvSeparator = ',';
                    } else if(arg.StartsWith("logpath=")) {
                        // Takes the text between the first and second single quote, so
                        // logpath='/tmp/log' splits into ["logpath=", "/tmp/log", ""] and yields
                        // /tmp/log. An unquoted value has no second element, and the indexing
                        // throws.
                        string[] args1 = arg.Split(new char[]{'\''});
                        logPath = args1[1];
                    } else if(arg.StartsWith("password=")) {
						string[] args1 = arg.Split(new char[]{'\''});
						password = args1[1];
					} else if (arg.StartsWith("writeExcel="))
                    {

						// Quoted paths are unwrapped and escaped quotes restored:
						// writeExcel='a\'b.xlsx' becomes a\'b.xlsx and then a'b.xlsx. The same
						// steps repeat for every write and export option.
						string filepath = arg.Substring("writeExcel=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");
                        spreadSheetFormat = SpreadSheetFormats.EXCEL;
                        try
                        {
							Helper.Log ("filepath given:" + filepath);
                            targetFormat = RENVETIXExportFormats.REPORTEXCEL;
							outputPath = filepath;
                        }
                        catch (Exception ex)
                        {
                            if (cb != null)
                                cb.exception(Exceptions.UndefinedHtmlTargetfile, ex.Message);
                        }

                    } else if (arg.StartsWith("writeOpenOffice=")) {

						string filepath = arg.Substring("writeOpenOffice=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

						spreadSheetFormat = SpreadSheetFormats.OPENOFFICE;
						outputPath = filepath;
						targetFormat = RENVETIXExportFormats.REPORTEXCEL;


					}
                    else if (arg.StartsWith("writeCVS="))
                    {
						string filepath = arg.Substring("writeCVS=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

                        spreadSheetFormat = SpreadSheetFormats.CSV;
                        outputPath = filepath;
                        targetFormat = RENVETIXExportFormats.REPORTEXCEL;
                        
                    } else if (arg.StartsWith("delimiter=")) {
						string[] args1 = arg.Split(new char[]{'='});
						// Only the first character after '=' is used, so delimiter=|x gives '|'.
						// An empty value makes the index throw.
						csvSeparator = args1[1][0];
						Helper.Log("separator = " + csvSeparator);
                    } else if(arg.StartsWith("exportDOC=")) {
						string filepath = arg.Substring("exportDOC=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

                        targetFormat = RENVETIXExportFormats.REPORTWORD;
						docFormat = RENVETIXDocFormats.REPORTDOC;
						outputPath = filepath;
					} else if(arg.StartsWith("encoding=")) {
						string[] args1 = arg.Split(new char[]{'='});

						// The value must be an integer code page, or Convert.ToInt32 throws. The
						// value 2 selects Encoding.Default, and any other number goes to
						// Encoding.GetEncoding, e.g. encoding=1252.
						int enc = Convert.ToInt32(args1[1]);

						if (enc == 2)
							MainClass.setEncoding(Encoding.Default);
						else
							MainClass.setEncoding(Encoding.GetEncoding(enc));

					} else if(arg.StartsWith("exportDOCX=")) {
						string filepath = arg.Substring("exportDOCX=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

						targetFormat = RENVETIXExportFormats.REPORTWORD;
						docFormat = RENVETIXDocFormats.REPORTDOCX;
						outputPath = filepath;
					} else if(arg.StartsWith("exportHTML=")) {
						string filepath = arg.Substring("exportHTML=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

						outputPath = filepath;
						targetFormat = RENVETIXExportFormats.REPORTWORD;
						docFormat = RENVETIXDocFormats.REPORTHTML;
					}

					else if(arg.StartsWith("exportOpenOffice=")) {
						string filepath = arg.Substring("exportOpenOffice=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

						outputPath = filepath;
						targetFormat = RENVETIXExportFormats.REPORTWORD;
						docFormat = RENVETIXDocFormats.REPORTOPENOFFICE;
					}
					else if(arg.StartsWith("exportPDF=")) {
						string filepath = arg.Substring("exportPDF=".Length);

						if (filepath.StartsWith ("'") && filepath.EndsWith ("'"))
							filepath = filepath.Substring (1, filepath.Length-2);
						filepath = filepath.Replace ("\\'", "'");

						outputPath = filepath;
						targetFormat = RENVETIXExportFormats.REPORTWORD;
						docFormat = RENVETIXDocFormats.REPORTPDF;
					} else if(arg == "adoc") {
						// Exact match only; unlike the other options, adoc carries no value.
						targetFormat = RENVETIXExportFormats.F4;
					}
                }
            }
            //convert given sourceData file to; new survey, spreadsheet, new RENVETIX-document, or simple HTML
            switch (targetFormat)
            {
                //SURVEY
                case RENVETIXExportFormats.SURVEY:
                    {

                        SurveyImporter importer = new SurveyImporter(cb);
						if (encodingIsSet)
							importer.setEncoding (cvsEncoding);
						if (password != null)
							importer.password = password;
						importer.Convert(sourceFilepath, workPath, csvSeparator);

                        break;
                    }

				case RENVETIXExportFormats.F4:
					{
						SSDF4Converter garsaNo = new SSDF4Converter(cb);
						// Any output path from the options is discarded, and the F4 output goes to
						// a new GUID-named path inside the work directory with no extension.
						outputPath = Path.Combine(workPath, Guid.NewGuid().ToString().ToUpper());     
				        garsaNo.convert(sourceFilepath,outputPath);
						break;
					}
				//SPREADSHEET
				case RENVETIXExportFormats.REPORTEXCEL:
					{
						RENVETIXExcelWriter exporter = new RENVETIXExcelWriter(cb);
						// Uses the spreadsheet format from the last writeExcel, writeOpenOffice or
						// writeCVS option and the separator left by any later delimiter or survey
						// option.
						exporter.exportExcel(sourceFilepath, outputPath, spreadSheetFormat, csvSeparator);
						break;
					}
				//RENVETIX as Word / ODF / HTML
				case RENVETIXExportFormats.REPORTWORD:
					{
						RENVETIXWordWriter exporter = new RENVETIXWordWriter(cb);
                        
						exporter.exportWord(sourceFilepath, outputPath, docFormat);
						break;
					}

				//HTML
				default:
					{
						//select proper converter
						HtmlConverter converter = new HtmlConverter(cb);

						// A log path of zero or one character is ignored, leaving the converter's
						// own logpath unchanged.
						if (logPath.Length > 1) {
							converter.logpath = logPath;
						}
						if (password != null)
							converter.password = password;
						

						// An empty source skips format detection: an empty HTML file is saved,
						// renamed, and Main returns without running the extension switch.
						if (new FileInfo (sourceFilepath).Length == 0) {
							outputPath = Path.Combine (workPath, Guid.NewGuid ().ToString ().ToUpper () + ".html");
							converter.saveEmpty(outputPath);
							converter.renameFile(outputPath);
							return;
						}

						// Upper-casing the extension makes .txt and .TXT match the same case. A
						// file with no extension falls to the default branch.
						switch (Path.GetExtension (sourceFilepath).ToUpper ()) {
						case ".TXT":
							outputPath = Path.Combine (workPath, Guid.NewGuid ().ToString ().ToUpper () + ".html");
							converter.parseText (sourceFilepath, outputPath);
							converter.renameFile (outputPath);
							break;
						case ".EPUB":
							// EPUB and slide inputs produce .pdf outputs, and unlike the HTML
							// paths they are not passed to renameFile.
							outputPath = Path.Combine (workPath, Guid.NewGuid ().ToString ().ToUpper () + ".pdf");
							converter.convertEpub (sourceFilepath, outputPath);
							break;
						case ".PPTX":
						case ".PPT":
							outputPath = Path.Combine (workPath, Guid.NewGuid ().ToString ().ToUpper () + ".pdf");
							converter.convertSlides (sourceFilepath, outputPath);
							break;
						default:
							outputPath = Path.Combine (workPath, Guid.NewGuid ().ToString ().ToUpper () + ".html");
							// Post-processing and renaming run only when convert reports success;
							// on false the output path is left as written.
							if(converter.convert (sourceFilepath, outputPath, tempPath, workPath)) {
								converter.processResult(outputPath, workPath);
								converter.renameFile(outputPath);
							}
							break;
						}
                        break;

                    }
 

            }
        }

		/// <summary>
		/// Sets both static fields together so the survey branch sees the flag and the encoding in
		/// agreement.
		/// </summary>
		public static void setEncoding(Encoding e) {
			cvsEncoding = e;
			encodingIsSet = true;
		}
    }
}
