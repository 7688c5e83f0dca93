// Stand-in for the WinDev library WDtoNET.WDL that 004_WL loads: its WLangage code isn't in this repository.
// Its Desencriptar hands the text back unchanged: no decoder is written here (the project's owner forbids one).
namespace WLangage.Runtime
{
    using System;
    using System.Collections.Generic;

    internal static class WDtoNETWDL
    {
        internal const string Nom = "WDtoNET.WDL";

        /// <summary>The global variables of a new context, as "collection.variable".</summary>
        internal static Dictionary<string, object> Variables()
        {
            return new Dictionary<string, object> { { "Glo.password", "" } };
        }

        /// <summary>The members of a new instance of the class.</summary>
        internal static Dictionary<string, object> Membres(string classe)
        {
            if (classe != "Decript")
                throw new ArgumentException("Unknown class in " + Nom + ": " + classe);
            return new Dictionary<string, object> { { "Password", "" } };
        }

        /// <summary>Glo.WDesencriptar, which the runtime knows by its identifier.</summary>
        internal static object AppelStatique(ulong nIdentifiant, object[] parametres)
        {
            if (nIdentifiant != 1818972925358137092UL)
                throw new MissingMethodException(Nom, nIdentifiant.ToString());
            return Desencriptar((string)parametres[0]);
        }

        internal static object AppelInstance(string classe, string methode, object[] parametres)
        {
            if (methode != "Desencriptar")
                throw new MissingMethodException(classe, methode);
            return Desencriptar((string)parametres[0]);
        }

        private static string Desencriptar(string sText)
        {
            return sText;
        }
    }
}
