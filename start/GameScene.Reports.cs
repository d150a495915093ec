// The scene builder's part for the reports: the accounting report, the market price list and the cheat screen with what it opens, with their HUD openers.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void ReportDialogues(UIDialogueLibrary library)
        {
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void ReportHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
        }
    }
}
