using WL;

namespace Bot_Vucem_472.Utils
{
    /// <summary>
    /// Hands the text to the WinDev library WDtoNET (004_WL) to be decrypted.
    /// </summary>
    public class Desencriptar
    {
        public static string WLDesencriptar(string texto)
        {
            return Glo.WDesencriptar(texto);
        }

        public static string DecryptFromBase64ToString(string texto)
        {
            return new Decript().Desencriptar(texto);
        }
    }
}
