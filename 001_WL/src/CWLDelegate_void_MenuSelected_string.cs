/*
 * Wraps a runtime callback in a MenuSelected delegate whose invocation passes its one string
 * through Enter, PrepareAppel, AddParam, ExecuteDelegate and Exit.
 */
using WLangage.Runtime;

using GalriVia;

namespace WL
{
	public class CWLDelegate_void_MenuSelected_string : CWDDelegateWL
	{
		private void  fWLDelegate(string parameter1)
		{
			Enter();
			PrepareAppel(1);
			AddParam(parameter1);
			ExecuteDelegate(null);
			Exit();
		}

		public override object GetDelegate()
		{
		    return new MenuSelected ( fWLDelegate );
		}

	}
}
