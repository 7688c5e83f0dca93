// Stand-in for WinDev's .NET runtime (a host program, not available here): only the members 004_WL calls.
// It loads the WDtoNET.WDL stand-in (WDtoNET.WDL.cs), keeps each context's global variables and factories,
// each instance's members, and a call's parameters and result.
namespace WLangage.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public delegate object Factory(LiaisonInstance liaison);

    public class InternalConstructor
    {
    }

    public class LiaisonInstance
    {
        private class Contexte
        {
            public Dictionary<string, object> Variables = WDtoNETWDL.Variables();
            public Dictionary<string, Factory> Factories = new Dictionary<string, Factory>();
        }

        private static readonly List<Contexte> s_contextes = new List<Contexte>();
        private static List<object> s_parametres = new List<object>();
        private static object s_retour;

        private readonly string m_classe;
        private readonly Dictionary<string, object> m_membres;

        private LiaisonInstance(string classe)
        {
            m_classe = classe;
            m_membres = WDtoNETWDL.Membres(classe);
        }

        /// <summary>Loads the library and gives the number of its new context.</summary>
        public static int nInitWDL(string chemin, string nomWDL, int n1, int n2)
        {
            // Only the name is checked. chemin, n1 and n2 are ignored and no file is read, whereas
            // the WinDev runtime loads the library from disk.
            if (nomWDL != WDtoNETWDL.Nom)
                throw new FileNotFoundException("Unknown WinDev library", nomWDL);
            s_contextes.Add(new Contexte());
            return s_contextes.Count - 1;
        }

        public static void DeclareFactory(int nContexte, string classe, Factory factory)
        {
            s_contextes[nContexte].Factories[classe] = factory;
        }

        /// <summary>Starts a call: no parameters yet, no result.</summary>
        public static void PrepareAppel()
        {
            s_parametres = new List<object>();
            s_retour = null;
        }

        public static void AddParam(object valeur)
        {
            s_parametres.Add(valeur);
        }

        public static object pGetReturnedValue(Type type)
        {
            return s_retour;
        }

        public static LiaisonInstance AlloueInstance(int nContexte, string classe, object objet)
        {
            return new LiaisonInstance(classe);
        }

        public static void GetVariableCollection(int nContexte, string collection, string variable)
        {
            s_retour = Lit(s_contextes[nContexte].Variables, collection + "." + variable);
        }

        public static void SetVariableCollection(int nContexte, string collection, string variable)
        {
            Ecrit(s_contextes[nContexte].Variables, collection + "." + variable);
        }

        public static void AppelMethodeStatique(int nContexte, ulong nIdentifiant, int nOptions, int nParametres)
        {
            s_retour = WDtoNETWDL.AppelStatique(nIdentifiant, Parametres(nParametres));
        }

        public void AppelMethodeInstance(string methode, int nParametres)
        {
            s_retour = WDtoNETWDL.AppelInstance(m_classe, methode, Parametres(nParametres));
        }

        public void GetMembreInstance(string membre)
        {
            s_retour = Lit(m_membres, membre);
        }

        public void SetMembreInstance(string membre)
        {
            Ecrit(m_membres, membre);
        }

        private static object[] Parametres(int nParametres)
        {
            if (nParametres != s_parametres.Count)
                throw new ArgumentException(nParametres + " parameters announced, " + s_parametres.Count + " pushed");
            return s_parametres.ToArray();
        }

        private static object Lit(Dictionary<string, object> valeurs, string nom)
        {
            if (!valeurs.TryGetValue(nom, out object valeur))
                throw new KeyNotFoundException("Unknown variable or member: " + nom);
            return valeur;
        }

        private static void Ecrit(Dictionary<string, object> valeurs, string nom)
        {
            Lit(valeurs, nom);
            valeurs[nom] = Parametres(1)[0];
        }
    }
}
