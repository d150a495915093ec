// The scene builder's part for the books: the population book and the dialogues it opens, the finances book, the king's report and the families' market presence, with their HUD openers.
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The dialogues of this part, in the UI manager's dialogue library.</summary>
        static void BookDialogues(UIDialogueLibrary library)
        {
        }

        /// <summary>The HUD pieces of this part, on the UI manager's canvases.</summary>
        static void BookHud(UIManager uiManager, Canvas cameraCanvas, Canvas overlayCanvas)
        {
        }
    }
}
