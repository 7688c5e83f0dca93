using System;
using System.Collections.Generic;
using FastReport;
using System.Windows.Forms;

namespace GalriVia
{
    /// <summary>
    /// Collects the report's data bands into worksheets. Call Declare for every object first, then
    /// Start, then Print for each printed band, then End.
    /// </summary>
    class TabularExport
    {
        private Dictionary<BandBase, ExportPage> mBands;

        private XlsxWorkbook mWorkbook;

        public TabularExport()
        {
            mBands = new Dictionary<BandBase, ExportPage>();
        }

        /// <summary>
        /// Returns the page an object feeds, or null when the object is not a TextObject in a
        /// DataBand or a DataBand itself. A DataBand whose parent has a page joins that page, so
        /// nested bands share one sheet.
        /// </summary>
        public ExportPage Declare(Base item)
        {
            BandBase bb = item as BandBase;

            // if we have already declared these dude, just return
            if (bb != null && mBands.ContainsKey(bb))
            {
                return mBands[bb];
            }

            Base parent = item.Parent;

            // Exact type checks, so subclasses of TextObject or DataBand are skipped.
            if (item.GetType() == typeof(FastReport.TextObject))
            {
                // if the text is not in a databand, skip it
                if (parent.GetType() != typeof(FastReport.DataBand))
                {
                    return null;
                }
                else
                {
                    // if not, get the parent and declare the text
                    ExportPage ep = Declare(parent);
                    ep.Declare((TextObject)item);
                    return ep;
                    
                }

            }
            else if (item.GetType() == typeof(FastReport.DataBand))
            {

                // if it is a data band, get the parent and the export page object 
                ExportPage ep = Declare(parent);
                if (ep == null)
                {
                    // which we'll have to create if it's null
                    ep = new ExportPage(item.Name);

                    // A top-level DataBand starts its own page, named after the band.
                    mBands[bb] = ep;

                    ep.Declare(bb);
                    return ep;
                }
                else
                {
                    mBands[bb] = ep;

                    DataBand db = (FastReport.DataBand)item;

                    ep.Declare(db);
                    return ep;
                }

            }

            return null;
        }

        /**
         * Finishes declaring the band and starts printing results out
         */
        public void Start(string file)
        {


            // Must run after all Declare calls, since column order and headers are fixed here.
            mWorkbook = new XlsxWorkbook(file, "Report", false);

            List<ExportPage> pages = new List<ExportPage>();

            // Several bands can map to one page; each page is started only once.
            foreach (ExportPage ep in mBands.Values)
            {
                if (!pages.Contains(ep))
                {
                    pages.Add(ep);
                }
            }

            foreach (ExportPage p in pages)
            {
                p.Start(mWorkbook);
            }
        }


        /// <summary>
        /// Bands never declared are ignored, so callers can pass every printed band.
        /// </summary>
        public void Print(BandBase band)
        {
            if (mBands.ContainsKey(band))
            {
                mBands[band].Print(band);
            }
        }


        /**
         * Finishes printing ExportPages out, too.
         */
        public void End()
        {

            // Same de-duplication as Start, so no worksheet is finished twice.
            List<ExportPage> pages = new List<ExportPage>();

            foreach (ExportPage ep in mBands.Values)
            {
                if (!pages.Contains(ep))
                {
                    pages.Add(ep);
                }
            }

            foreach (ExportPage p in pages)
            {
                p.End();
            }

            // Finish the workbook off   

            mWorkbook.Finish();
            // Start must run again before another Print or End.
            mWorkbook = null;
        }
    }
}
