// Stand-in for UnityEngine.Screen (Unity engine): the size of the game's screen in pixels (1280 x 720 unless set).
namespace UnityEngine
{
	public static class Screen
	{
		private const int DefaultWidth = 1280;
		private const int DefaultHeight = 720;

		public static int width { get; private set; } = DefaultWidth;

		public static int height { get; private set; } = DefaultHeight;

		// There is no window, so fullscreen changes nothing; the host sets the size with this.
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}

		internal static void Reset()
		{
			width = DefaultWidth;
			height = DefaultHeight;
		}
	}
}
