/*
 * Declares callback signatures for menu selection and report sending.
 */
using System.Windows.Forms;
using FastReport;

namespace GalriVia
{
    public delegate void MenuSelected(string Item);

    public delegate void SendReport(string FileName, string SuggestedName);

}
