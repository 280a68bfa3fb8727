// Stand-in for UnityEngine.GUILayout (Unity engine): immediate-mode GUI; a button answers true in the OnGUI of the frame
// after the host clicked a button of its text (EngineHost.ClickButton).
namespace UnityEngine
{
	public static class GUILayout
	{
		internal static string clicked;

		public static bool Button(string text)
		{
			return text == clicked;
		}
	}
}
