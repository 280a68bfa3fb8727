using System.Globalization;

namespace Core.Utility
{
	public static class Parsing
	{
		// The one culture saves are written and read in, so that they read back on any machine.
		public static CultureInfo Culture
		{
			get { return CultureInfo.InvariantCulture; }
		}
	}
}
