/*
 * Shared base for the writers. It declares the output formats for text documents, a pre-pass that
 * validates the XML input and sets the progress maximum, and the parser states used while reading
 * that input.
 */
using System;
using System.Xml;
using System.IO;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
	public enum RENVETIXDocFormats {
		REPORTDOC,
		REPORTDOCX,
		REPORTPDF,
		REPORTOPENOFFICE,
		REPORTHTML
	};
	public class RENVETIXWriter : GarsaNo
	{

		public RENVETIXWriter ()
		{
		}


		/// <summary>
		/// Counts element starts to set the callback's progress maximum and returns false if the
		/// XML is malformed. Without a callback it reads nothing, returns true and leaves the
		/// stream untouched.
		/// </summary>
		protected bool TellAmountOfNodes(ref FileStream xmlStream) {
			bool xmlFileOK = true;
			if (callback != null) {
				int amountNodes = 0;
				// Disposing this reader leaves the stream open, so it can be rewound for the real
				// parse; after a parse error the stream is closed and false is returned.
				using (XmlReader reader = XmlReader.Create(xmlStream)) {
					try {
						while (reader.Read ()) {
							if (reader.NodeType == XmlNodeType.Element)
								amountNodes++;
						}
					} catch (XmlException e) {
						xmlFileOK = false;
						Console.WriteLine ("exceptionInfo: " + e.Message + " in " + xmlStream.Name + " ");
						// The reader's line info is used to reopen the file and print the
						// offending line.
						IXmlLineInfo lineInfo = (IXmlLineInfo)reader;
						string name = xmlStream.Name;
						xmlStream.Close ();
						using (var stream = File.Open(name, FileMode.Open, FileAccess.Read)) {
							using (var streamReader = new StreamReader (stream)) {
								string lineToRecover = null;
								// Reading LineNumber lines leaves the last one, the line the
								// parser failed on, in lineToRecover.
								for (int i = 0; i < lineInfo.LineNumber; i++) {
									lineToRecover = streamReader.ReadLine ();
								}
								Console.WriteLine();
								Console.WriteLine ("line is " + lineToRecover);
								Console.WriteLine ();
							}
							stream.Close ();
						}
					}
				}
				// The maximum is set even after a failure, with the count reached before the
				// error.
				callback.setMaxProgress (amountNodes);
				if (xmlFileOK)
					xmlStream.Position = 0;
			}
			return xmlFileOK;
		}

		/// <summary>
		/// NOTHING must stay 0, because the Excel writer tests the state against 0 to ignore
		/// elements outside a sheet.
		/// </summary>
		protected enum ParserStates {
			NOTHING = 0,
			STYLES,
			STYLE,
			DOCS,
			DOC,
			FONT,
			PAGE,
			PARAGRAPH,
			LIST,
			LISTENTRY,
			TABLE,
			TABLEROW,
			TABLECELL,
			LINK,
			BOOKMARK,
			SHEET,
			ROW,
			COL,
			XSPAN,
			YSPAN,
			BACKGROUNDCOLOR,
			TEXTCOLOR,
			TEXTFONT,
			ITALIC,
			BOLD,
			ALIGNMENTLEFT,
			ALIGNMENTCENTER,
			ALIGNMENTRIGHT
		};
	}
}
