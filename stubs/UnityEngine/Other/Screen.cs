// Stand-in for Unity's UnityEngine.Screen and ScreenOrientation (a portrait 1080x1920 device by default; a host or test may set the size).
namespace UnityEngine
{
	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public sealed class Screen
	{
		private static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

		// Settable in the stand-in (Unity's are read-only) so that a host or test can pick the device's size.
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;

		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;

		// Reads back the device's actual orientation: AutoRotation follows the screen's shape.
		public static ScreenOrientation orientation
		{
			get
			{
				if (s_Orientation == ScreenOrientation.AutoRotation || s_Orientation == ScreenOrientation.Unknown)
				{
					return height >= width ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
				}
				return s_Orientation;
			}
			set { s_Orientation = value; }
		}
	}
}
