// The scene builder's part for the HUD: the game menu panel and build menu, the player's resources, the overlay toggles and the HUD's buttons, with the screens they open.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void HudDialogues(UIDialogueLibrary library)
        {
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void Hud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas, BuildManager buildManager)
        {
        }
    }
}
