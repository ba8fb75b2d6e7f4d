/*
 * Converts an XML description of sheets, rows and cells into a spreadsheet file and saves it as
 * Excel, CSV or OpenDocument. A pre-pass in the base class counts elements for the progress bar
 * and rejects malformed XML. A single XmlReader pass then drives a small state machine: each
 * element start sets the current ParserStates value, and text is routed by that state either into
 * the current cell or into span and colour settings. Style and span settings build up while a col
 * element is open and are applied when it closes, after which they reset. Progress, warnings,
 * errors, the output path and the final status are all reported through the callback.
 */
using System;
using System.IO;
using System.Xml;
using RENVETIX.ElsaTia;
using Aspose.Cells;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
	public class RENVETIXExcelWriter : RENVETIXWriter
	{
		/// <summary>
		/// Index into book.Worksheets of the sheet being filled; -1 until the first sheet element
		/// is read.
		/// </summary>
		private int worksheetIndex;
		/// <summary>
		/// Names already given to worksheets in this export, so each new name can be made unique.
		/// </summary>
		private System.Collections.Generic.List<string> sheetNames;

		public RENVETIXExcelWriter (ConverterCallback c)
		{
			callback = c;
		}

		/// <summary>
		/// Returns nothing; the outcome goes to the callback. Status 0 follows a completed parse
		/// and save, and status 1 follows malformed input or a failure that reaches the outer
		/// catch.
		/// </summary>
		public void exportExcel(String infile, String outfile, SpreadSheetFormats format = SpreadSheetFormats.EXCEL, char delimiter = ';') {
			Workbook book = new Workbook();
			// With the Excel checks turned off for CSV and ODS, the Text case below enforces the
			// per-cell length limits itself: 32767 characters for Excel and 65535 for Calc.
			if (format != SpreadSheetFormats.EXCEL)
				book.Settings.CheckExcelRestriction = false;

			// Both fields are reset on every call, so one writer instance can export several files
			// one after another.
			this.worksheetIndex = -1;
			this.sheetNames = new System.Collections.Generic.List<string> ();
			Cells cells = null;
			// Starts at -1 so the increment on the first row gives row 0; currentCol is set to -1
			// on each row for the same reason.
			int currentRow = -1;
			int currentCol = 0;
			// Number of columns inserted so far in the current worksheet; a column is inserted
			// only when a cell or a span reaches past it.
			int columnCount = 0;
			int xSpan = 1;
			int ySpan = 1;
			// Collects number format, font, fill and alignment for the open col element and is
			// replaced by a fresh Style after each one.
			Style cellStyle = new Style ();

			ParserStates currentState = ParserStates.NOTHING;
			try {
				FileStream xmlStream = new FileStream (infile, FileMode.Open, FileAccess.Read);

				// A false result means the pre-pass hit an XML error and has already closed the
				// stream, so nothing is parsed and status 1 is sent.
				if (TellAmountOfNodes(ref xmlStream)) {
					// The reader closes the stream when it is disposed.
					using (XmlReader reader = XmlReader.Create (xmlStream, new XmlReaderSettings { CloseInput = true })) {

						try {
							while (reader.Read ()) {
								switch (reader.NodeType) {
								case XmlNodeType.Element:
									if (reader.Name == "sheet") {
										// For CSV only the first sheet element gets a worksheet;
										// every other format gets one worksheet per sheet element.
										if (this.worksheetIndex <= -1 || format != SpreadSheetFormats.CSV) {
											this.worksheetIndex++;

											// A new Workbook already holds one worksheet, so the
											// first sheet reuses it. Example: the second sheet has
											// index 1, Count is 1, 1 + 1 > 1, so one worksheet is
											// added.
											if (this.worksheetIndex + 1 > book.Worksheets.Count) {
												book.Worksheets.Add ();
											}

											if (reader.HasAttributes) {
												String sheetName = reader.GetAttribute ("name");
												// A sheet element with attributes but no name
												// attribute keeps the default sheet name.
												if (sheetName != null && sheetName.Length > 0) {
													// Names are cut to 31 characters. A duplicate gets a
													// counter that replaces trailing characters to stay
													// within that length. Example: a second "Data"
													// becomes "Data2", and a second 31-character name
													// keeps its first 30 characters and gains "2".
													if (sheetName.Length > 31) {
														sheetName = sheetName.Substring (0, 31);
													}
													String baseName = sheetName;
													int i = 2;
													while (this.sheetNames.Contains(sheetName)) {
														String appendNumber = i.ToString ();
														sheetName = baseName.Substring (0, Math.Min (baseName.Length, 31 - appendNumber.Length)) + appendNumber;
														i++;
													}
													this.sheetNames.Add (sheetName);
													book.Worksheets [this.worksheetIndex].Name = sheetName;
												}
											}

											// Row, column, column count and spans restart for each
											// new worksheet; the CSV branch below skips this, so
											// row numbering continues.
											currentState = ParserStates.SHEET;
											cells = book.Worksheets [this.worksheetIndex].Cells;
											currentRow = -1;
											currentCol = 0;
											columnCount = 0;
											xSpan = 1;
											ySpan = 1;

										} else {
											// A later CSV sheet goes on in the first worksheet,
											// its rows after the rows written so far.
											currentState = ParserStates.SHEET;
										}
									}
									// Elements outside a sheet, where the state is NOTHING, are
									// ignored apart from the progress tick below.
									if (currentState != 0) {
										if (reader.Name == "row") {
											currentState = ParserStates.ROW;
											currentRow++;
											currentCol = -1;
											// Inserting at currentRow shifts any cells below it
											// down, so every row element adds a new row.
											cells.InsertRow (currentRow);
										} else if (reader.Name == "col") {
											currentState = ParserStates.COL;
											currentCol++;
											// Example: the third col in a row has currentCol 2;
											// with columnCount 2, 2 + 1 > 2, so column 2 is
											// inserted and columnCount becomes 3.
											if (currentCol + 1 > columnCount) {
												cells.InsertColumn (columnCount);
												columnCount++;
											}

											if (reader.HasAttributes) {
												// The span attribute sets the same horizontal span
												// as an xspan child element. A value that cannot be
												// parsed leaves xSpan at 1.
												String spanString = reader.GetAttribute ("span");
												if (spanString != null && spanString.Length > 0) {
													try {
														xSpan = Convert.ToInt32 (spanString);
													} catch (FormatException e) {
														Console.WriteLine ("exceptionInfo: wrong number format, expected Integer, got :" + spanString);
														Console.WriteLine ("exception message " + e.Message);
													}
												}

												String cellType = reader.GetAttribute ("type");
												if (cellType != null && cellType.Length > 0) {
													// The type is stored as the style's number format,
													// and the Text case reads it back to choose how to
													// parse the value. An unknown type keeps the default
													// string handling.
													if (cellType == "date") {
														cellStyle.Number = (int)SpreadSheetCellTypes.CellTypeDate;
													} else if (cellType == "integer") {
														cellStyle.Number = (int)SpreadSheetCellTypes.CellTypeInteger;
													} else if (cellType == "float") {
														cellStyle.Number = (int)SpreadSheetCellTypes.CellTypeFloat;
													} else if (cellType == "currency") {
														cellStyle.Number = (int)SpreadSheetCellTypes.CellTypeCurrency;
													} else if (cellType == "percentage") {
														cellStyle.Number = (int)SpreadSheetCellTypes.CellTypePercentage;
													}

												}
											}
										} else if (reader.Name == "textcolor") {
											// These four states only wait for the element's text,
											// which the Text case turns into a colour or a span.
											currentState = ParserStates.TEXTCOLOR;
										} else if (reader.Name == "backgroundcolor") {
											currentState = ParserStates.BACKGROUNDCOLOR;
										} else if (reader.Name == "xspan") {
											currentState = ParserStates.XSPAN;
										} else if (reader.Name == "yspan") {
											currentState = ParserStates.YSPAN;
										} else if (reader.Name == "italic") {
											// Flags such as italic, bold and alignment take effect
											// at once and leave the state at COL, so text after
											// them still goes into the cell.
											cellStyle.Font.IsItalic = true;
										} else if (reader.Name == "bold") {
											cellStyle.Font.IsBold = true;
										} else if (reader.Name == "left") {
											cellStyle.HorizontalAlignment = TextAlignmentType.Left;
										} else if (reader.Name == "center") {
											cellStyle.HorizontalAlignment = TextAlignmentType.Center;
										} else if (reader.Name == "right") {
											cellStyle.HorizontalAlignment = TextAlignmentType.Right;
										} else {
											// Any other tag drops the state to SHEET, so text
											// inside it is not written to the cell.
											currentState = ParserStates.SHEET;
										}
									}
									// One tick per element start matches the element count the
									// pre-pass gave to setMaxProgress.
									if (callback != null) {
										callback.done (1);
									}
									break;


								case XmlNodeType.Text:
									if (currentState == ParserStates.COL) {
										// Only newlines, tabs and spaces are trimmed from both
										// ends; other whitespace stays in the value.
										char[] charsToTrim = { '\n', '\t', ' ' };
										String val = reader.Value.Trim (charsToTrim);
										// Example: a 40000-character value written to Excel keeps
										// its first 32767 characters, and the callback gets a
										// warning.
										if(format == SpreadSheetFormats.EXCEL && val.Length > 32767) {
											val = val.Remove(32767);
											if(callback != null)
												callback.warning("removed characters from cell exceding the 32767 maximum of Excel format");
										}
										else if(format == SpreadSheetFormats.OPENOFFICE && val.Length > 65535) {
											val = val.Remove(65535);
											if(callback != null)
												callback.warning("removed characters from cell exceding the 65535 maximum of Calc format");
										}
										switch (cellStyle.Number) {

										case (int)SpreadSheetCellTypes.CellTypeString:
										default:
											// A leading apostrophe is doubled, so "'abc" is stored
											// as "''abc".
											if (val.StartsWith ("'"))
												val = "'" + val;
											cells [currentRow, currentCol].PutValue (val);
											break;
										case (int)SpreadSheetCellTypes.CellTypeDate:
											try {
												// Convert.ToDateTime parses with the current
												// culture, so the same date text can be read
												// differently on different machines. A value that
												// fails to parse leaves the cell empty.
												DateTime date = Convert.ToDateTime (val);
												cells [currentRow, currentCol].PutValue (date);
											} catch (FormatException e) {
												Console.WriteLine ("exceptionInfo: wrong format, expected date string, got :" + val);
												Console.WriteLine ("exception message " + e.Message);
											}
											break;
										case (int)SpreadSheetCellTypes.CellTypeInteger:
											try {
												// A number beyond the 32-bit range is reported like a
												// wrong format and the cell stays empty.
												int intVal = Convert.ToInt32 (val);
												cells [currentRow, currentCol].PutValue (intVal);
											} catch (Exception e) when (e is FormatException || e is OverflowException) {
												Console.WriteLine ("exceptionInfo: wrong format, expected Integer, got :" + val);
												Console.WriteLine ("exception message " + e.Message);
											}
											break;
										case (int)SpreadSheetCellTypes.CellTypeFloat:
											try {
												// The invariant culture makes "1.5" parse the same
												// way whatever the machine's locale is.
												float floatVal = Convert.ToSingle (val, System.Globalization.CultureInfo.InvariantCulture);
												cells [currentRow, currentCol].PutValue (floatVal);
											} catch (FormatException e) {
												Console.WriteLine ("exceptionInfo: wrong format, expected float, got :" + val);
												Console.WriteLine ("exception message " + e.Message);
											}
											break;
										case (int)SpreadSheetCellTypes.CellTypeCurrency:
											try {
												double doubleVal = Convert.ToDouble (val, System.Globalization.CultureInfo.InvariantCulture);
												cells [currentRow, currentCol].PutValue (doubleVal);
											} catch (FormatException e) {
												Console.WriteLine ("exceptionInfo: wrong format, expected float, got :" + val);
												Console.WriteLine ("exception message " + e.Message);
											}
											break;
										case (int)SpreadSheetCellTypes.CellTypePercentage:
											try {
												// Percentages are given as whole numbers and stored
												// as fractions. Example: "25" is stored as 0.25.
												float floatVal = Convert.ToSingle (val, System.Globalization.CultureInfo.InvariantCulture) / 100;
												cells [currentRow, currentCol].PutValue (floatVal);
											} catch (FormatException e) {
												Console.WriteLine ("exceptionInfo: wrong format, expected float, got :" + val);
												Console.WriteLine ("exception message " + e.Message);
											}
											break;
										}
									}
									else if (currentState == ParserStates.XSPAN) {
										try {
											xSpan = Convert.ToInt32 (reader.Value);
										} catch (FormatException e) {
											Console.WriteLine ("exceptionInfo: wrong format, expected Integer, got :" + reader.Value);
											Console.WriteLine ("exception message " + e.Message);
										}
									} else if (currentState == ParserStates.YSPAN) {
										try {
											ySpan = Convert.ToInt32 (reader.Value);
										} catch (FormatException e) {
											Console.WriteLine ("exceptionInfo: wrong format, expected Integer, got :" + reader.Value);
											Console.WriteLine ("exception message " + e.Message);
										}
									} else if (currentState == ParserStates.TEXTCOLOR) {
										 
										Aspose.Cells.Font currentFont = cellStyle.Font;
										try {
											// ColorTranslator.FromHtml accepts forms such as
											// "#FF0000" or a colour name. On failure the font
											// colour is left unchanged.
											currentFont.Color = System.Drawing.ColorTranslator.FromHtml (reader.Value);
										} catch (Exception e) {
											Console.WriteLine ("exceptionInfo: wrong format at Textcolor, got :" + reader.Value);
											Console.WriteLine ("exception message " + e.Message);
										}
									} else if (currentState == ParserStates.BACKGROUNDCOLOR) {
										try {
											// The fill only shows because the pattern is set to
											// Solid together with the foreground colour.
											cellStyle.ForegroundColor = System.Drawing.ColorTranslator.FromHtml (reader.Value);
											cellStyle.Pattern = BackgroundType.Solid;
										} catch (Exception e) {
											Console.WriteLine ("exceptionInfo: wrong format at Backgroundcolor, got :" + reader.Value);
											Console.WriteLine ("exception message " + e.Message);
										}

									} else if (currentState == ParserStates.BOLD) {
										cellStyle.Font.IsBold = true;
									}
									break;
								case XmlNodeType.ProcessingInstruction:
								case XmlNodeType.XmlDeclaration:
									Console.WriteLine (reader.Name, reader.Value);
									break;
								case XmlNodeType.Comment:
									Console.WriteLine (reader.Value);
									break;


								case XmlNodeType.EndElement:
									if (reader.Name == "col") {
										// Example: col at currentCol 2 with xSpan 3 and
										// columnCount 3 gives 2 + 3 > 3. Two columns are inserted
										// at index 3, columnCount becomes 5, and columns 2 to 4 of
										// ySpan rows starting at currentRow are merged.
										if (xSpan != 1 || ySpan != 1) {
											if (currentCol + xSpan > columnCount) {
												cells.InsertColumns (columnCount, currentCol + xSpan - columnCount);
												columnCount = currentCol + xSpan;
											}
											cells.Merge (currentRow, currentCol, ySpan, xSpan);
										}
										// Spans are reset here because they belong to a single col
										// element.
										xSpan = 1;
										ySpan = 1;

										currentState = ParserStates.ROW;
										if (cellStyle != null) {
											// The style is set only on the col's own cell, which
											// is the top-left cell of any merge.
											cells [currentRow, currentCol].SetStyle (cellStyle);
										}
										cellStyle = new Style ();
									} else if (reader.Name == "xspan" || reader.Name == "yspan" || reader.Name == "textcolor" ||
										       reader.Name == "backgroundcolor") {
										// Closing a colour or span element returns to COL, so
										// later text in the same col is written to the cell again.
										currentState = ParserStates.COL;
									} else if (reader.Name == "sheet") {
										// Columns are fitted once the sheet's cells are written.
										book.Worksheets [this.worksheetIndex].AutoFitColumns ();
										// The state goes back to NOTHING, so rows and cols outside
										// a sheet are ignored.
										currentState = ParserStates.NOTHING;
									}
									break;
								case XmlNodeType.EndEntity:
									break;
								}
							}
						} catch (XmlException e) {
							// After a parse error the workbook built so far is still saved below.
							if (callback != null)
								callback.exception (Exceptions.INVALIDCODESNAPPROJECT, e.Message);
						}
						if (callback != null) {
							callback.done (1);
						}
					}

					switch (format) {
					case SpreadSheetFormats.EXCEL:
						try {

							XlsSaveOptions options = new XlsSaveOptions ();
							// Aspose's cache for large workbooks is pointed at the system temp
							// directory.
							options.CachedFileFolder = System.IO.Path.GetTempPath ();
							book.Save (outfile, options);
						} catch (Exception e) {
							if (callback != null)
								callback.exception (Exceptions.ERROR, "occured at " + outfile + " message is" + e.Message);
						}
						break;
					case SpreadSheetFormats.CSV :
						TxtSaveOptions txtOptions = new TxtSaveOptions ();
						// The separator comes from the delimiter argument, which is ';' unless the
						// caller passes another one.
						txtOptions.Separator = delimiter;
						try {
							book.Save (outfile, txtOptions);
						} catch (Exception e) {
							if (callback != null)
								callback.exception (Exceptions.ERROR, "occured at " + outfile + " message is" + e.Message);
						}
						break;
					case SpreadSheetFormats.OPENOFFICE :
						try {
							book.Save (outfile, SaveFormat.ODS);
						} catch (Exception e) {
							if (callback != null)
								callback.exception (Exceptions.ERROR, "occured at " + outfile + " message is" + e.Message);
						}
						break;
					}

					// The output path is reported before status 0 so the receiver can pick up the
					// file.
					if (callback != null) {
						callback.url (outfile);
						callback.status (0);
					}
				} else {
					if(callback != null)
						callback.status (1);
				}
			} catch (Exception e) {

				// Any failure outside the inner handlers ends up here and is written to the
				// console, and the callback gets status 1.
				Console.WriteLine ("exceptionInfo: couldn't open xml file:");
				Console.WriteLine ("exception message " + e.Message);

				if (callback != null)
					callback.status (1);
			}

		}
	}

	/// <summary>
	/// Chooses both the save path in exportExcel and which per-cell length limit applies.
	/// </summary>
	public enum SpreadSheetFormats
	{
		EXCEL,
		CSV,
		OPENOFFICE
	};

	/// <summary>
	/// These values are written to Style.Number when a col has a type attribute, and the Text case
	/// switches on them; any other Number value falls to the string handling.
	/// </summary>
	public enum SpreadSheetCellTypes
	{
		CellTypeString = 0,
		CellTypeInteger = 1,
		CellTypeFloat = 4,
		CellTypeDate = 15,
		/// <summary>
		/// Currency values are written as doubles and percentage values as floats; both take their look
		/// from the number format.
		/// </summary>
		CellTypeCurrency = 6, /*examples found gaben dieses format ebenso nicht standard xls verbal
									also wird float dafuer benutzt*/
		CellTypePercentage = 9  // examples found gaben dieses format ebenso nicht standard xls verbal also wird float dafuer benutzt
	}
}
