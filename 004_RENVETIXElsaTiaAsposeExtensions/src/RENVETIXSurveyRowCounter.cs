/*
 * Makes a first pass over a workbook through Aspose.Cells LightCells to count the rows that hold
 * at least one value, so the caller can set a progress maximum before the real import. Count loads
 * the file with this object as the cell handler. Aspose then calls StartRow for each row, which
 * clears isValidRow, and ProcessCell for its cells, which increments rowCount at most once per
 * row, on the first non-empty string, numeric or date cell. A password-protected file or any other
 * load error is reported through the callback, and Count returns false.
 */
using System;
using Aspose.Cells;

namespace RENVETIX.ElsaTia.AsposeExtensions
{
    public class RENVETIXSurveyRowCounter : LightCellsDataHandler
    {
        public int rowCount;
        public string password;
        private bool isValidRow;
        private ConverterCallback callback;
        public RENVETIXSurveyRowCounter(ConverterCallback c)
        {
            
            rowCount = 0;
            callback = c;
            password = null;
            // Every instance applies the license as soon as it is built.
            init();
        }

        public void init()
        {
            // Set the license
            License license = new License();
            // The license file is looked up by this relative name.
            license.SetLicense("Aspose.Total.lic");
        }

        public Boolean Count(string infile)
        {
            LoadOptions options = new LoadOptions();
            options.LightCellsDataHandler = this;
            if(password!=null)
            {
                options.Password = password;
            }
            Workbook w = null;
            bool result = true;
            try
            {
                w = new Workbook(infile, options);
            }
            catch (CellsException cex)
            {
                // A protected file is recognized only by this exact message text.
                if (cex.Message == "Please provide password for the Workbook file.")
                {
                    callback?.exception(Exceptions.PROTECTED);
                }
                else
                {
                    callback?.exception(Exceptions.ERROR, cex.Message);
                }
                result = false;
            }
            if (result)
            {
                int sheetCount = w.Worksheets.Count;
                // rowCount includes the header row too, so rowCount - 1 is the number of data
                // rows; when one row or none was counted, no maximum is set.
                if (rowCount > 1 && callback != null)
                {
                    callback.setMaxProgress(rowCount - 1);
                }
                return true;
            }
            return false;
        }


        public bool StartRow(int rowIndex)
        {
            Helper.Log(" ------------------ Process Row:" + rowIndex);
            // Reset for each row, so ProcessCell counts a row once however many of its cells are
            // filled.
            isValidRow = false;
            return true;
        }

        public bool StartSheet(Worksheet sheet)
        {
            return true;
        }

        public bool ProcessRow(Row row)
        {
            // row is finished ... not relevant here
            return true;
        }

        public bool StartCell(int column)
        {
            return true;
        }

        public bool ProcessCell(Cell cell)
        {

            if (!isValidRow)
            {
                // Whitespace-only strings do not make a row count, and cells of other types, such
                // as booleans, are ignored.
                if (cell.Type == CellValueType.IsString)
                // check if empty
                {
                    string value = cell.StringValue.Trim();
                    if (value.Length > 0)
                    {
                        isValidRow = true;
                        rowCount++;
                    }
                }
                else if (cell.Type == CellValueType.IsNumeric)
                {
                    isValidRow = true;
                    rowCount++;
                }
                else if (cell.Type == CellValueType.IsDateTime)
                {
                    isValidRow = true;
                    rowCount++;
                }
            }

            return true;
        }
    }
}
