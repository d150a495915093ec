// Stand-in for Unity's UnityEngine.Screen, Display, DisplayInfo and RefreshRate (Unity is not on this
// machine). There is no window here: one display of 1920x1080 at 60 Hz and 96 dpi is reported, the game's
// window fills it, and SetResolution and MoveMainWindowTo only change the values reported afterwards.
// The display layout never changes, so Display.onDisplaysUpdated is never raised.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        const int DisplayWidth = 1920;
        const int DisplayHeight = 1080;
        const int DisplayRefreshRate = 60;

        static DisplayInfo mainDisplay = new DisplayInfo
        {
            name = "Display 1",
            width = DisplayWidth,
            height = DisplayHeight,
            refreshRate = new RefreshRate { numerator = DisplayRefreshRate, denominator = 1 },
            workArea = new RectInt(0, 0, DisplayWidth, DisplayHeight),
        };

        /// <summary>Width of the game's window in pixels.</summary>
        public static int width { get; private set; } = DisplayWidth;

        /// <summary>Height of the game's window in pixels.</summary>
        public static int height { get; private set; } = DisplayHeight;

        public static float dpi => 96f;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The display's mode (not the window's size), as in Unity.</summary>
        public static Resolution currentResolution => new Resolution { width = DisplayWidth, height = DisplayHeight, refreshRate = DisplayRefreshRate };

        /// <summary>The modes the display supports: only its own here.</summary>
        public static Resolution[] resolutions => new[] { currentResolution };

        public static DisplayInfo mainWindowDisplayInfo => mainDisplay;

        public static void GetDisplayLayout(List<DisplayInfo> displayLayout)
        {
            displayLayout.Clear();
            displayLayout.Add(mainDisplay);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        /// <summary>There is only one display, so the window stays on it; the operation is done at once.</summary>
        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
            => new AsyncOperation { isDone = true };
    }

    public class Display
    {
        public delegate void DisplaysUpdatedDelegate();

        public static event DisplaysUpdatedDelegate onDisplaysUpdated;
    }

    public struct DisplayInfo
    {
        public string name;
        public int width;
        public int height;
        public RefreshRate refreshRate;
        public RectInt workArea;
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;

        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }
}
