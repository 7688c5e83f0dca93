/*
 * Holds one report as a plain pair of identifier and text.
 */
namespace GalriVia {
	class EDIReport
	{
		public string Id;
		public string Text;
	}
}
