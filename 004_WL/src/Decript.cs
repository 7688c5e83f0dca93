/*
 * Wraps an object hosted by the WLangage runtime. Each member call follows the same order: it
 * prepares a call, pushes any argument, invokes the named member through this instance's
 * LiaisonInstance handle, then reads the returned value back and converts it to a string. The
 * static constructor initializes the shared context first, so every allocation uses
 * WDtoNETContexte.m_nContexte.
 */
namespace WL
{
    using System;
    using System.Runtime.InteropServices;
    using WLangage.Runtime;

    [ComVisible(false)]
    public class Decript
    {
        static Decript()
        {
            WDtoNETContexte.InitContexte();
        }

        /// <summary>
        /// Leaves m_LiaisonInstance null, so no runtime instance is bound to this object.
        /// </summary>
        protected internal Decript(InternalConstructor p)
        {
        }

        /// <summary>
        /// The factory registered in WDtoNETContexte uses this constructor to wrap an existing
        /// runtime instance instead of allocating a new one.
        /// </summary>
        protected internal Decript(LiaisonInstance p)
        {
            this.m_LiaisonInstance = p;
        }

        public Decript()
        {
            LiaisonInstance.PrepareAppel();
            this.m_LiaisonInstance = LiaisonInstance.AlloueInstance(WDtoNETContexte.m_nContexte, "Decript", this);
        }

        public string Desencriptar(string sText)
        {
            LiaisonInstance.PrepareAppel();
            LiaisonInstance.AddParam(sText);
            this.m_LiaisonInstance.AppelMethodeInstance("Desencriptar", 1);
            object resultado = LiaisonInstance.pGetReturnedValue(typeof(string));
            return (string)Convert.ChangeType(resultado, typeof(string));
        }

        public string Password
        {
            get
            {
                LiaisonInstance.PrepareAppel();
                this.m_LiaisonInstance.GetMembreInstance("Password");
                object resultado = LiaisonInstance.pGetReturnedValue(typeof(string));
                return (string)Convert.ChangeType(resultado, typeof(string));
            }
            set
            {
                LiaisonInstance.PrepareAppel();
                LiaisonInstance.AddParam(value);
                this.m_LiaisonInstance.SetMembreInstance("Password");
            }
        }

        protected internal LiaisonInstance m_LiaisonInstance;
    }
}
