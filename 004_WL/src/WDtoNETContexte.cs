/*
 * Opens the runtime context lazily and registers a factory so the runtime can wrap its "Decript"
 * instances.
 */
namespace WL
{
    using System.Runtime.InteropServices;
    using WLangage.Runtime;

    [ComVisible(false)]
    internal class WDtoNETContexte
    {
        private static object CrearDecript(LiaisonInstance liaison)
        {
            return new Decript(liaison);
        }

        internal static void InitContexte()
        {
            // -1 marks the context as not yet opened; once m_nContexte holds any other value,
            // later calls skip initialization.
            if (m_nContexte == -1)
            {
                m_nContexte = LiaisonInstance.nInitWDL("", "WDtoNET.WDL", 0, 9);
                LiaisonInstance.DeclareFactory(m_nContexte, "Decript", new Factory(WDtoNETContexte.CrearDecript));
            }
        }

        internal static int m_nContexte = -1;
    }
}
