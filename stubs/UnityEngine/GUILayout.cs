// Stand-in for UnityEngine.GUILayout (Unity engine): immediate-mode GUI; the stand-in has no GUI events, so no button is ever clicked.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static bool Button(string text)
		{
			return false;
		}
	}
}
