using System;
using System.Collections.Generic;
using FastReport;

namespace GalriVia
{
    /**
     * Tabular Band -- if we think about it, in order to 
     * do a proper outer join we have to have all of them    
     * on from the same start -- the only band which needs a   
     * start is the detail band.
     * 
     */
    class TabularBand
    {

        private TabularBand mParent;

        private int mPadding;

        public int mStartPosition;
        private List<TextObject> mElements;

        public TabularBand(TabularBand parent, int startPosition)
        {
            mStartPosition = startPosition;
            mParent = parent;

            // Example: parent with 2 columns at 0, a sibling adding 3, this band starting at 5
            // gets padding 5 - 2 = 3.
            mPadding = startPosition;

            if (parent != null)
            {
                mPadding -= parent.TotalColumns();
            }

            mElements = new List<TextObject>();
        }

        public bool Add(TextObject element)
        {
            if (mElements.Contains(element))
            {
                return false;
            }

            mElements.Add(element);
            return true;
        }


        /**
         * How many columns is this thing
         */
        public int TotalColumns()
        {
            int ret = mPadding + mElements.Count;

            if (mParent != null)
            {
                ret += mParent.TotalColumns();
            }

            return ret;
        }


        public void PrintTitles(TabularOutput output)
        {
            foreach (TextObject e in mElements)
            {
                output.PrintString(e.Name);
            }
        }


        /// <summary>
        /// Prints at the given column; returns the column after this band's cells.
        /// </summary>
        public int Print(TabularOutput output, int position)
        {

            // A band that doesn't continue at the current column starts a new row and reprints its
            // parent chain first, so nested rows repeat parent values.
            if (position != mStartPosition)
            {
                // change of bands, terminate the line
                if (position>0 || (mStartPosition==0&&position>0))
                {
                    output.EndRow();
                }

                if (mParent != null)
                {
                    // print the parent
                    mParent.Print(output, -1);
                }

                // The padding fills from the parent's columns to this band's start.
                output.PrintPadding(mPadding);
            }

            foreach (TextObject e in mElements)
            {
                output.Print(e);
            }

            return mStartPosition + mElements.Count;
        }
    }
}
