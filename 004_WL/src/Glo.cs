/*
 * Gives static access to runtime state. The password property reads and writes the "Glo"
 * collection variable in the shared context. WDesencriptar calls a static runtime method
 * identified by numeric arguments, passing one string and converting the result back to a string.
 */
namespace WL
{
    using System;
    using WLangage.Runtime;

    public class Glo
    {
        static Glo()
        {
            WDtoNETContexte.InitContexte();
        }

        public static string password
        {
            get
            {
                LiaisonInstance.PrepareAppel();
                LiaisonInstance.GetVariableCollection(WDtoNETContexte.m_nContexte, "Glo", "password");
                object resultado = LiaisonInstance.pGetReturnedValue(typeof(string));
                return (string)Convert.ChangeType(resultado, typeof(string));
            }
            set
            {
                LiaisonInstance.PrepareAppel();
                LiaisonInstance.AddParam(value);
                LiaisonInstance.SetVariableCollection(WDtoNETContexte.m_nContexte, "Glo", "password");
            }
        }

        public static string WDesencriptar(string sText)
        {
            LiaisonInstance.PrepareAppel();
            LiaisonInstance.AddParam(sText);
            // The trailing 1 matches the one parameter pushed by AddParam, in the same way as the
            // count passed in Decript.Desencriptar.
            LiaisonInstance.AppelMethodeStatique(WDtoNETContexte.m_nContexte, 1818972925358137092UL, 0x70000, 1);
            object resultado = LiaisonInstance.pGetReturnedValue(typeof(string));
            return (string)Convert.ChangeType(resultado, typeof(string));
        }
    }
}
