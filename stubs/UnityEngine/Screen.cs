// Part of a stand-in for the Unity engine (UnityEngine): the screen of a portrait phone,
// 1080 x 1920 pixels. The host may set Screen.orientation to simulate a rotation; height follows it.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
    }

    public sealed class Screen
    {
        const int LongSide = 1920;
        const int ShortSide = 1080;

        static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

        static Screen()
        {
            Engine.ResetHook += () => s_Orientation = ScreenOrientation.Portrait;
        }

        public static int height
        {
            get
            {
                return s_Orientation == ScreenOrientation.LandscapeLeft || s_Orientation == ScreenOrientation.LandscapeRight
                    ? ShortSide : LongSide;
            }
        }

        public static ScreenOrientation orientation
        {
            get { return s_Orientation; }
            set { s_Orientation = value; }
        }
    }
}
