/*
 * Writes one cell at a time into a worksheet, choosing text, number or date cells from the runtime
 * type of a text object's value, and ends rows on request.
 */
using System;
using FastReport;

namespace GalriVia
{
    class TabularOutput
    {

        private XlsxWorkbook mWorkbook;
        private XlsxWorksheet mWorksheet;

        private uint DATE_FORMAT;
        
        public TabularOutput(XlsxWorkbook workbook, XlsxWorksheet worksheet)
        {

            mWorkbook = workbook;
            mWorksheet = worksheet;

            DATE_FORMAT = mWorkbook.NewFormat("mm/dd/yyyy");
        }

        /// <summary>
        /// Day zero of spreadsheet serial dates; for example 1900-01-01 is 2 days after it and is
        /// written as 2.
        /// </summary>
        private static DateTime INITIAL_TIME=new DateTime(1899, 12, 30);

        public void PrintPadding(int padding)
        {
            for (int i = 0; i < padding; i++)
            {                
                // Each padding step writes an empty text cell to move one column right.
                PrintString("");
            }
        }

        public void PrintString(string value)
        {
            mWorksheet.Txt(value);
        }

        public void Print(TextObject text)
        {
            object obj = text.Value;
            // Prefixing and then dropping the first character turns obj into its string form; a
            // null obj takes the empty-string branch instead.
            string reformattedValue = "=" + obj;

            if (obj == null)
            {
                this.PrintString("");
            }
            else if (obj.GetType() == typeof(string))
            {
                this.PrintString(reformattedValue.Substring(1));
            }
            else if (obj.GetType() == typeof(DateTime))
            {
                DateTime dt = (DateTime)obj;
                TimeSpan ts = dt.Subtract(INITIAL_TIME);
                // The int cast drops the time of day, so 1900-01-01 18:00 (2.75 days) is written
                // as day 2 in the registered date format.
                mWorksheet.Num("" + ((int)ts.TotalDays), DATE_FORMAT);                
            }
            else if (obj.GetType() == typeof(Double))
            {
                // Written through the default number format, with the invariant decimal point; only
                // exact Double and int types become numbers, other numeric types fall through to text.
                mWorksheet.Num(((Double)obj).ToString(System.Globalization.CultureInfo.InvariantCulture), 0);
            }
            else if (obj.GetType() == typeof(int))
            {
                mWorksheet.Num(reformattedValue.Substring(1), 0);
            }
            else
            {
                this.PrintString(reformattedValue.Substring(1));
            }

        }

        public void EndRow()
        {
            mWorksheet.Row();
        }
    }
}
