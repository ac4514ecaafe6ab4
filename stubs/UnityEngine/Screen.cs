// Engine stand-in: the size of the device's screen in pixels, set by the host.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 640;
		public static int height { get; private set; } = 960;

		public static void SetResolution(int newWidth, int newHeight, bool fullscreen)
		{
			width = newWidth;
			height = newHeight;
		}
	}
}
