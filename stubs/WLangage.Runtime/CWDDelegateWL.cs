// Stand-in for WinDev's .NET runtime (a host program, not available here): the base of the delegates 001_WL wraps.
// The host gives the WinDev procedure the delegate stands for as Procedure; ExecuteDelegate runs it with the
// parameters pushed between PrepareAppel(n) and ExecuteDelegate, in that order.
namespace WLangage.Runtime
{
    using System;
    using System.Threading;

    public abstract class CWDDelegateWL
    {
        private object[] m_parametres;
        private int m_nParametres;

        /// <summary>The WinDev procedure: it receives the call's parameters.</summary>
        public Action<object[]> Procedure { get; set; }

        public abstract object GetDelegate();

        /// <summary>Enter and Exit bound one call: calls through the same delegate run one at a time.</summary>
        protected void Enter()
        {
            Monitor.Enter(this);
        }

        protected void Exit()
        {
            Monitor.Exit(this);
        }

        protected void PrepareAppel(int nParametres)
        {
            m_parametres = new object[nParametres];
            m_nParametres = 0;
        }

        protected void AddParam(object valeur)
        {
            m_parametres[m_nParametres++] = valeur;
        }

        /// <summary>Runs the procedure; retour is null for a procedure that returns nothing.</summary>
        protected void ExecuteDelegate(object retour)
        {
            Procedure(m_parametres);
        }
    }
}
