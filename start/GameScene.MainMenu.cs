// The scene builder's part for the main menu's screens: new game, character selection, save, load, settings, key bindings, credits, changelog and privacy policy.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void MainMenuDialogues(UIDialogueLibrary library)
        {
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void MainMenuHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
        }
    }
}
