/*
 * Adapts a runtime callback to the SendReport delegate: each invocation is bracketed by Enter and
 * Exit and forwards both strings in their given order.
 */
using WLangage.Runtime;

using GalriVia;

namespace WL
{
	public class CWLDelegate_void_SendReport_string_string : CWDDelegateWL
	{
		private void  fWLDelegate(string parameter1, string parameter2)
		{
			Enter();
			PrepareAppel(2);
			AddParam(parameter1);
			AddParam(parameter2);
			ExecuteDelegate(null);
			Exit();
		}

		public override object GetDelegate()
		{
		    return new SendReport ( fWLDelegate );
		}

	}
}
