/*
 * Lays out one worksheet from FastReport data and child bands, with each distinct text object as
 * one column. Declare calls register bands parents first. Each new band starts at the number of
 * text columns declared before it. Start creates the worksheet and writes the header row in
 * start-column order, and it must come before Print. Print writes band values and carries the last
 * printed column from one call to the next. End finishes the worksheet.
 */
using System;
using System.Collections.Generic;
using FastReport;

namespace GalriVia
{
    class ExportPage
    {
        public String mName;
        /// <summary>
        /// Count of distinct text objects declared so far; it becomes the start column of the next
        /// new band.
        /// </summary>
        private int mCurrentPosition;

        private Dictionary<BandBase, TabularBand> mBands;

        private TabularOutput mOutput;
        /// <summary>
        /// Column reached by the last Print, as returned by TabularBand.Print; the next band
        /// compares it with its own start to decide on a new row.
        /// </summary>
        private int mPrintPosition;

        private XlsxWorksheet mWorksheet;
                
        public ExportPage(string name)
        {
            mName = name;
            mCurrentPosition = 0;
            mPrintPosition = 0;
            mBands = new Dictionary<BandBase, TabularBand>();
        }

        public void Declare(TextObject text)
        {
            // current position increases

            if (Declare(text.Parent as BandBase).Add(text))
            {
                mCurrentPosition++;
            }
        }

        public TabularBand Declare(BandBase band)
        {

            if (band == null)
            {
                return null;
            }

            if (band.GetType() == typeof(ReportPage))
            {
                return null;
            }

            if (band.GetType() != typeof(FastReport.DataBand) && band.GetType() != typeof(FastReport.ChildBand))
            {
                return null;
            }

            if (mBands.ContainsKey(band))
            {
                return mBands[band];
            }

            // Declaring the parent first makes its TabularBand exist before the child's padding is
            // computed; for example, with three text columns already declared the new band starts
            // at column 3.
            TabularBand tb = new TabularBand(Declare(band.Parent as BandBase), mCurrentPosition);
            mBands[band] = tb;
            return tb;
        }

        public void Start(XlsxWorkbook workbook)
        {

            mWorksheet = workbook.NewWorksheet(mName, 1u);
                                                   
            mOutput = new TabularOutput(workbook,mWorksheet);

            // ok we have to be smart about column ordering.

            // Sort the exports by the starting position
            List<TabularBand> exports = new List<TabularBand>();
            foreach (TabularBand b in mBands.Values)
            {
                if (!exports.Contains(b))
                {
                    exports.Add(b);
                }
            }                        
            
            exports.Sort(delegate(TabularBand a, TabularBand b) {

                if (a.mStartPosition == b.mStartPosition) return 0;
                else if (a.mStartPosition <= b.mStartPosition) return -1;
                else return 1;
            });
            
            foreach (TabularBand b in exports)
            {                
                b.PrintTitles(mOutput);
            }

            mOutput.EndRow();

        }

        public void Print(BandBase band)
        {
            if (mBands.ContainsKey(band))
            {
                mPrintPosition = mBands[band].Print(mOutput,mPrintPosition);
            }
        }


        public void End()
        {
            mWorksheet.Finish();
        }
    }
}
