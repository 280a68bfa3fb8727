// Stand-in for UnityEngine.WWW (Unity engine): only its URL escaping (UTF-8, space as '+', other specials as %xx).
using System.Text;

namespace UnityEngine
{
	public class WWW
	{
		private const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
		private const string Hex = "0123456789abcdef";

		public static string EscapeURL(string s)
		{
			if (s == null)
			{
				return null;
			}
			StringBuilder escaped = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ')
				{
					escaped.Append('+');
				}
				else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
				{
					escaped.Append('%').Append(Hex[b >> 4]).Append(Hex[b & 15]);
				}
				else
				{
					escaped.Append((char)b);
				}
			}
			return escaped.ToString();
		}
	}
}
