// The scene builder's part for the world's context menus and the game's event dialogues.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void WorldDialogues(UIDialogueLibrary library)
        {
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void WorldHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
        }
    }
}
