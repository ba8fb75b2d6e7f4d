/*
 * Imports a survey workbook, or a CSV or ODS file first converted to a temporary .xls, so that
 * each data row holding a value becomes one case written by RENVETIXPrimaryDocument. Convert runs
 * two LightCells passes: RENVETIXSurveyRowCounter first counts rows for the progress maximum, then
 * this class handles the cells while the workbook loads. Row 0 is parsed into headers keyed by
 * column, and each header's prefix character decides what the column feeds: the case name, author,
 * date or comment, families, or coded text. A single currentPD is reused: StartRow exports the
 * previous row if it held a value and then clears it, and Convert exports the last row after
 * loading ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Cells;


namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class SurveyImporter : GarsaNo, LightCellsDataHandler
    {
        /// <summary>
        /// These counters include the header row's cells and are only logged and exposed through
        /// properties.
        /// </summary>
        private int cellCount;
        private int formulaCount;
        private int stringCount;

        /// <summary>
        /// Comments keyed by text, created once per distinct text with one .txt file each;
        /// currentPD also deduplicates them by text.
        /// </summary>
        private Dictionary<string, RENVETIXComment> comments;

        private int rowLength;
        /// <summary>
        /// Index of the row being read; row 0 holds the headers and is never exported.
        /// </summary>
        private int currentRow;
        private bool isValidRow;

        /// <summary>
        /// Filled only from row 0; a data cell whose column has no entry here is skipped.
        /// </summary>
        private Dictionary<int, RENVETIXHeaderCell> headers;
        private string outdir;
        private RENVETIXPrimaryDocument currentPD;

        private RENVETIXSurveyRowCounter rowCounter;

        private Encoding cvsEncoding;
        /// <summary>
        /// The encoding is passed to the CSV loader only after setEncoding has been called;
        /// otherwise TxtLoadOptions keeps its own default.
        /// </summary>
        private bool encodingIsSet;

        public SurveyImporter(ConverterCallback c)
        {
            cellCount = 0;
            formulaCount = 0;
            stringCount = 0;
            currentRow = 0;
            rowLength = 0;
            isValidRow = false;
            callback = c;

            currentPD = new RENVETIXPrimaryDocument(c);
            // Placeholder name; StartRow renames the document for every row.
            currentPD.name = "" + 1;
            comments = new Dictionary<string, RENVETIXComment>();
            headers = new Dictionary<int, RENVETIXHeaderCell>();

            cvsEncoding = Encoding.Default;
            encodingIsSet = false;
        }



        /// <summary>
        /// CSV and ODS input is first re-saved as an .xls file in the output directory, because
        /// both the row counter and the parsing pass load the workbook from a file path; the file is
        /// removed once the rows are imported.
        /// </summary>
        public void Convert(string infile, string outDir, char separator)
        {

            // The extension is upper-cased, so ".csv" and ".CSV" are treated the same.
            String extension = Path.GetExtension(infile).ToUpper();
            if (extension == ".CSV")
            {
                TxtLoadOptions loadOptions = new TxtLoadOptions(LoadFormat.CSV);
                // separator is used only for CSV input.
                loadOptions.Separator = separator;
                if (encodingIsSet)
                {
                    loadOptions.Encoding = cvsEncoding;
                }

                Guid g = Guid.NewGuid();
                string tempFilename = g.ToString().ToUpper() + ".xls";

                String tempPath = Path.Combine(outDir, tempFilename);
                SaveOptions o = new XlsSaveOptions();
                Workbook workbook = new Workbook(infile, loadOptions);
                workbook.Save(tempPath, o);
                infile = tempPath;
            }
            // generate xls file as temp dir, because rowCounter & Workbook needs it as a file
            if (extension == ".ODS")
            {
                LoadOptions loadOptions = new LoadOptions();
                loadOptions.Password = password;
                Guid g = Guid.NewGuid();
                string tempFilename = g.ToString().ToUpper() + ".xls";
                String tempPath = Path.Combine(outDir, tempFilename);
                SaveOptions o = new XlsSaveOptions();
                Workbook workbook = new Workbook(infile, loadOptions);
                // Pending revisions are accepted so the saved copy holds the final cell values.
                workbook.AcceptAllRevisions();
                workbook.Save(tempPath, o);
                infile = tempPath;
            }
            // count rows to set progress bar
            rowCounter= new RENVETIXSurveyRowCounter(callback);
            // outdir must be set before the parsing pass, because createComment writes comment
            // files there while the headers are read.
            outdir = outDir;
            LoadOptions options = new LoadOptions();

            if (password!=null)
            {
                rowCounter.password = password;
                options.Password = password;
            }

            // A failed count, from a protected or unreadable file, has already been reported
            // through the callback by the counter, so the import stops here.
            if (!rowCounter.Count(infile))
            {
                return;
            }

            // add row parser
            options.LightCellsDataHandler = this;

            // Initiate workbook with data file
            Workbook w = null;
            try
            {
                w = new Workbook(infile, options);
            }
            catch (CellsException cex)
            {
                // The password prompt is matched on its exact message text; any other failure is
                // reported with its message.
                if (cex.Message == "Please provide password for the Workbook file.")
                {
                    callback?.exception(Exceptions.PROTECTED);
                }
                else
                {
                    callback?.exception(Exceptions.ERROR, cex.Message);
                }
                return;
            }
            // Get worksheets
            int sheetCount = w.Worksheets.Count;
            Helper.Log("Total sheets: " + sheetCount+", cells: "+cellCount+", strings: "+stringCount+", formulas: "+formulaCount);
            // write last row into a project document
            if (currentRow > 0 && isValidRow)
            {
                currentPD.export(outdir);
            }
            // The temporary .xls of a CSV or ODS survey is not kept beside the documents.
            if (extension == ".CSV" || extension == ".ODS")
            {
                File.Delete(infile);
            }

            if (callback != null)
            {
                callback.status(0);
            }

        }


        public int CellCount
        {
            get { return cellCount; }
        }

        public int FormulaCount
        {
            get { return formulaCount; }
        }

        public int StringCount
        {
            get { return stringCount; }
        }

        public bool StartSheet(Worksheet sheet)
        {
            Helper.Log("Processing sheet[" + sheet.Name + "]");
            return true;
        }

        public bool StartRow(int rowIndex)
        {

            Helper.Log(" ------------------ Process Row:" + rowIndex);

            //write last row, but skip first row, because it contains the headers
            if (currentRow > 0 && isValidRow)
            {
                currentPD.export(outdir);
            }
            // reset/return properties
            currentRow = rowIndex;
            isValidRow = false;
            // clear() must come before the name and the family are set, because it wipes both;
            // every case is placed in the family "Imported Survey Data".
            currentPD.clear();
            currentPD.name="case "+currentRow;

            currentPD.createFamily("Imported Survey Data", null);

            if (callback != null)
            {
                // Progress advances once for each row started, including the header row.
                callback.done(1);
            }



            return true;
        }

        public bool ProcessRow(Row row)
        {
            // row is finished ... not relevant here
            return true; ;
        }

        public bool StartCell(int column)
        {
            Helper.Log("start cell:" + column);
            return true; ;
        }

        public bool ProcessCell(Cell cell)
        {

            // count the columns of the header row
            // all other rows are valid once they contain a non-empty value
            if (currentRow == 0)
            {
                rowLength++;
            }
            else if (!isValidRow) {
                // Whitespace-only strings do not make a row valid; numeric and date cells always
                // do.
                if (cell.Type == CellValueType.IsString)
                // check if empty
                {
                    string value = cell.StringValue.Trim();
                    if (value.Length > 0)
                    {
                        isValidRow = true;
                    }
                } else if (cell.Type == CellValueType.IsNumeric)
                {
                    isValidRow = true;
                } else if (cell.Type == CellValueType.IsDateTime)
                {
                    isValidRow = true;
                }
            }

            string val = "";
            cellCount++;
            if (cell.IsFormula)
            {
                formulaCount++;
            }
            if (cell.Type == CellValueType.IsString)
            {
                stringCount++;
            }

            if (currentRow == 0)
            {
                // fetch headers
                if (cell.Type == CellValueType.IsString || cell.Type == CellValueType.IsNumeric)
                {
                    // check validity of chraracters
                    string value = checkCharacters(cell.StringValue);
                    // Only string or numeric header cells register a column; a header of any other
                    // type leaves the column out of headers, so its data is never read.
                    headers[cell.Column] = new RENVETIXHeaderCell();


                    // parse header: ([comment-prefix][codename]|[family-prefix][documentGroup]|[numeric][nominal]|event[number])['[-/+/[comment-identifier]]']
                    int prefixLength = 1;
                    // A header starting with "<" marks a column to ignore.
                    if (value == null || value.Length == 0 || value.StartsWith("<")) {
                        headers[cell.Column].type = cellType.IGNORE;
                        // An empty header has no prefix to skip.
                        if (value.Length == 0)
                        {
                            prefixLength = 0;
                        }
                    } else if (value.StartsWith("!")) {
                        headers[cell.Column].type = cellType.PDNAME;
                    } else if (value.StartsWith("^")) {
                        headers[cell.Column].type = cellType.PDAUTHOR;
                    } else if (value.StartsWith("&")) {
                        headers[cell.Column].type = cellType.PDDATE;
                    }
                    else if (value.StartsWith("~")) {
                        headers[cell.Column].type = cellType.PDCOMMENT;
                    }
                    else if (value.StartsWith(".")) {
                        headers[cell.Column].type = cellType.DICHOFAMILY;
                    }
                    else if (value.StartsWith(":"))
                    {
                        headers[cell.Column].type = cellType.FIELDCELLFAMILY;
                    }
                    else if (value.StartsWith("#"))
                    {
                        headers[cell.Column].type = cellType.MULTIFAMILY;
                    }
                    else
                    {
                        // A header without any of the prefix characters names a code, so its whole
                        // text becomes the title.
                        headers[cell.Column].type = cellType.CODE;
                        prefixLength = 0;
                    }

                    //each column header may specify a comment... that is added to all string values in this column...
                    int charPos = value.IndexOf("::");
                    // E.g. ".Smoker::Asked at intake": charPos is 7, title = Substring(1, 6) =
                    // "Smoker" and comment = "Asked at intake". The comment file is written now,
                    // even if no data row ever uses it.
                    if (charPos > -1) {
                        headers[cell.Column].title=value.Substring(prefixLength, charPos - prefixLength);
                        charPos += 2;
                        String comment = value.Substring(charPos, value.Length - charPos);
                        headers[cell.Column].comment=comment;
                        if (!comments.ContainsKey(comment))
                        {
                            comments.Add(comment, createComment(comment));
                        }
                    } else
                    {
                        // Without "::" the title is the header minus its prefix, e.g. ":Gender"
                        // gives "Gender"; comment stays null, so getComment later returns null.
                        headers[cell.Column].title=value;
                        headers[cell.Column].title=value.Substring(prefixLength, value.Length - prefixLength);
                    }
                    Helper.Log("header: " + value);
                }

            }

            // create codes and quotations
            if (currentRow > 0)
            {
                Helper.Log("[" + cell.StringValue + "]");
                string value = cell.StringValue.Trim();
                // exclude empty cells
                if (headers.ContainsKey(cell.Column) && value.Length > 0)
                {
                    RENVETIXHeaderCell header = headers[cell.Column];
                    switch (header.type)
                    {
                        case cellType.IGNORE:
                            break;
                        // survey name
                        case cellType.PDNAME:
                            // A date cell is turned into text with DateTime.ToString, which uses
                            // the current culture.
                            if (cell.Type == CellValueType.IsDateTime)
                            {
                                try
                                {
                                    currentPD.name = cell.DateTimeValue.ToString();
                                }
                                catch (FormatException fe)
                                { }
                            } else
                            {
                                currentPD.name = cell.StringValue;
                            }
                            break;
                        // PD author
                        case cellType.PDAUTHOR:
                            currentPD.author = cell.StringValue;
                            break;
                        // PD date
                        case cellType.PDDATE:
                            if (cell.Type == CellValueType.IsDateTime)
                            {
                                try
                                {
                                    // A date cell is turned into text and parsed again by
                                    // timestamp; if that parse fails, the case has no date.
                                    currentPD.timestamp(cell.DateTimeValue.ToString());
                                }
                                catch (FormatException fe)
                                { }
                            } else
                            {
                                currentPD.timestamp(cell.StringValue);
                            }
                            break;
                        // PD comment
                        case cellType.PDCOMMENT:
                            // The cell text itself becomes a shared comment, written to its own
                            // file on first use, and its id becomes the case comment.
                            currentPD.setPDComment(getComment(cell.StringValue));
                            break;

                        case cellType.DICHOFAMILY:
                            // Only "1", "yes" or "ja" (the last two in any letter case) put the
                            // case in the family named by the header title.
                            if (string.Equals(cell.StringValue, "1")
                                || string.Equals(cell.StringValue.ToLower(), "yes")
                                || string.Equals(cell.StringValue.ToLower(), "ja")
                                )
                            {
                                currentPD.createFamily(header.title, getComment(header.comment));
                            }
                            break;
                        // value is a categorical attribute for a variable
                        // the value must be unique within this column,
                        // name of the family corresponds to variable as specified by the header name,
                        // name of the code is the cell content
                        case cellType.FIELDCELLFAMILY:
                            // first create a family for the variable
                            RENVETIXComment comment = getComment(header.comment);
                            // E.g. a header ":Gender" and the cell "female" give the family
                            // "Gender::female".
                            currentPD.createFamily(header.title + "::" + cell.StringValue, comment);
                            break;
                        // comma separated string that represents multiple categorical variable values for one variable
                        case cellType.MULTIFAMILY:
                            // E.g. a header "#Languages" and the cell "de, en" give the families
                            // "Languages::de" and "Languages::en", since each part is trimmed.
                            string[] values = cell.StringValue.Split(new char[] { ',' });
                            foreach(string s in values)
                            {
                                RENVETIXComment comment2 = getComment(header.comment);
                                currentPD.createFamily(header.title + "::" + s.Trim(), comment2);
                            }
                            break;
                        case cellType.COMMENT:
                        case cellType.CODE:
                            if (cell.Type == CellValueType.IsDateTime)
                            {
                                try
                                {
                                    val = cell.DateTimeValue.ToString();
                                    // append must run before createCode, because the quotation
                                    // takes its offsets from the text just appended; the quotation
                                    // is named after the cell value and linked to a code named
                                    // after the header title.
                                    currentPD.append(header.title, val);
                                    currentPD.createCode(header.title, getComment(header.comment), val);
                                }
                                catch (FormatException fe)
                                { }
                            } else
                            {
                                val = cell.StringValue;
                                currentPD.append(header.title, val);
                                currentPD.createCode(header.title, getComment(header.comment), val);
                            }

                            break;


                    }
                }
            }


            // Returning false tells LightCells not to keep this cell in the loaded workbook;
            // everything the import needs has already been recorded above.
            return false; ;
        }

        /// <summary>
        /// Null text gives null, which means no comment; otherwise there is one RENVETIXComment per
        /// distinct text, created on the first request.
        /// </summary>
        private RENVETIXComment getComment(string commentText)
        {
            RENVETIXComment comment = null;
            if (commentText != null)
            {
                if (comments.ContainsKey(commentText))
                {
                    comment = comments[commentText];
                }
                else
                {
                    comment = createComment(commentText);
                    comments.Add(commentText, comment);
                }
            }
            return comment;
        }

        /// <summary>
        /// Writes the text as UTF-8 to a file in outdir named by a new uppercase GUID with ".txt",
        /// and records that path as fileloc; every call makes a new id and a new file.
        /// </summary>
        private RENVETIXComment createComment(string commentText)
        {
            RENVETIXComment comment = new RENVETIXComment();
            comment.comment = commentText;
            string commentId = System.Guid.NewGuid().ToString().ToUpper();
            comment.commentId = commentId;
            String outfile = Path.Combine(outdir, commentId + ".txt");
            comment.fileloc = outfile;
            File.WriteAllText(outfile, commentText, Encoding.UTF8);
            return comment;
        }

        /// <summary>
        /// Must be called before Convert to have an effect, and only CSV loading uses it.
        /// </summary>
        public void setEncoding(Encoding e)
        {
            cvsEncoding = e;
            encodingIsSet = true;
        }

        /// <summary>
        /// Replaces every char below 32, such as tabs and line breaks, with a space and keeps the
        /// length unchanged, so the "::" positions found later match the input.
        /// </summary>
        private string checkCharacters(String line)
        {
            int len = line.Length;
            StringBuilder sb = new StringBuilder(len);
            char ch;
            for (int i = 0; i < len; i++)
            {
                ch = line[i];
                // filter everything smaller then 32 (space) to space
                if (ch < ' ')
                {
                    ch = ' ';
                    Helper.Log("found and filtered an illegal character");
                }
                sb.Append(ch); // Add the character to the string

            }
            String val = sb.ToString();
            return val;
        }
    }

    /// <summary>
    /// Column roles assigned from header prefixes in ProcessCell, where COMMENT shares the CODE
    /// branch.
    /// </summary>
    public enum cellType
    {
        IGNORE,
        PDNAME,
        PDAUTHOR,
        PDDATE,
        PDCOMMENT,
        DICHOFAMILY,
        FIELDCELLFAMILY,
        MULTIFAMILY,
        COMMENT,
        CODE
    }
}
