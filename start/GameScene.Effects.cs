// The scene builder's part for the scene's effects: the night's tint of the global light, the clouds over the
// map, the campfire of the splash screen, the main menu's fade-in and the build menu's scroll views. The click
// sounds and the fonts of the controls and texts are the scene kit's (SceneKit.WithEffects).
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static Start.SceneKit;

namespace Start
{
    public static partial class GameScene
    {
        /// <summary>The night shader (the global light that it tints, on once the game is loaded), the clouds on a
        /// world-space canvas over the map, the main menu's buttons fading in, and the build menu's lists, which
        /// scroll up and down only while their buttons overflow them.</summary>
        static void SceneEffects(GameManager gameManager, WorldManager worldManager, UIManager uiManager)
        {
            gameManager.nightShader.SetActive(false);
            Set(gameManager.nightShader.AddComponent<NightShader>(), "light2D", gameManager.nightShader.AddComponent<Light2D>());

            Clouds clouds = UIChild<Clouds>(Child<Canvas>(worldManager, "Clouds Canvas"), "Clouds");
            clouds.rectTransform = (RectTransform)clouds.transform;
            clouds.cloudsImage = clouds.gameObject.AddComponent<Image>();
            // The clouds' animation runs an hour a game hour in clear weather, up to four under a weather at its height.
            clouds.minAnimationSpeed = 1f;
            clouds.maxAnimationSpeed = 4f;
            clouds.modificationSpeed = 1f;
            worldManager.clouds = clouds.WithAssets();

            UIMainMenuMainButtons mainButtons = Get<UIMainMenu>(uiManager, "mainMenuScript").mainButtons;
            foreach (Button button in mainButtons.GetComponentsInChildren<Button>(true))
            {
                FadeInElement fadeIn = button.gameObject.AddComponent<FadeInElement>();
                fadeIn.image = button.GetComponent<Image>();
                fadeIn.speed = 1f;
            }

            foreach (BuildMenuScrollview list in uiManager.GetMenuPanel().scrollviewsList)
            {
                ScrollRect scrollRect = list.GetComponent<ScrollRect>();
                ScrollViewAutoDisabler disabler = list.gameObject.AddComponent<ScrollViewAutoDisabler>();
                disabler.parentObject = (RectTransform)list.transform;
                disabler.scrollviewContent = scrollRect.content;
                disabler.lockVertical = true;
                disabler.controlScrollRect = scrollRect;
                ScrollviewContentClamper clamper = list.gameObject.AddComponent<ScrollviewContentClamper>();
                clamper.rectTransform = scrollRect.content;
                clamper.scrollviewTransform = (RectTransform)list.transform;
            }
        }

        /// <summary>The campfire that burns on the splash screen while the game loads.</summary>
        static void SplashEffects(RectTransform splash)
        {
            LoadingCampfire campfire = UIChild<LoadingCampfire>(splash, "Campfire");
            campfire.image = campfire.gameObject.AddComponent<Image>();
            campfire.secondsOnEachFrame = 0.1f;
            campfire.WithAssets();
        }
    }
}
