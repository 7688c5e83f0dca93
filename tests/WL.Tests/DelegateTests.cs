using GalriVia;
using WL;
using Xunit;

namespace WL.Tests
{
    public class DelegateTests
    {
        [Fact]
        public void MenuSelectedRunsTheProcedureWithTheItem()
        {
            object[] got = null;
            CWLDelegate_void_MenuSelected_string d = new CWLDelegate_void_MenuSelected_string { Procedure = a => got = a };
            FastReportProxy proxy = new FastReportProxy();
            proxy.OnEDIClick = (MenuSelected)d.GetDelegate();
            proxy.OnEDIClick("EDI-7");
            Assert.Equal(new object[] { "EDI-7" }, got);
        }

        [Fact]
        public void SendReportRunsTheProcedureWithFileAndName()
        {
            object[] got = null;
            CWLDelegate_void_SendReport_string_string d = new CWLDelegate_void_SendReport_string_string { Procedure = a => got = a };
            FastReportProxy proxy = new FastReportProxy();
            proxy.OnSendReportClick = (SendReport)d.GetDelegate();
            proxy.OnSendReportClick("/tmp/x.pdf", "Reporte.pdf");
            Assert.Equal(new object[] { "/tmp/x.pdf", "Reporte.pdf" }, got);
        }
    }
}
