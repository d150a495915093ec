/*
 * Fades an image and a text in from transparent to fully opaque, but only in the main menu;
 * elsewhere both are shown opaque at once. Awake picks the starting alpha, and Update raises it
 * until the fade is done.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FadeInElement : MonoBehaviour
{
    public Image image;
    public TMP_Text text;
    public float speed;

    Color imageColor;
    Color textColor;

    /// <summary>
    /// Fade position from 0 to 1, used directly as alpha. It keeps its default 0 in the main menu,
    /// which is what starts the fade.
    /// </summary>
    float fadeInProgress;

    void Awake()
    {
        if (!LoadingManager.instance.IsInMainMenu())
        {
            fadeInProgress = 1.0f;

            if (image != null)
            {
                // Only RGB is kept from the starting colour, so the element always ends at alpha
                // 1, whatever alpha it had before.
                imageColor = image.color;
                image.color = new Color(imageColor.r, imageColor.g, imageColor.b, 1.0f);
            }

            if (text != null)
            {
                textColor = text.color;
                text.color = new Color(textColor.r, textColor.g, textColor.b, 1.0f);
            }
        }
        else
        {
            if (image != null)
            {
                imageColor = image.color;
                image.color = new Color(imageColor.r, imageColor.g, imageColor.b, 0.0f);
            }

            if (text != null)
            {
                textColor = text.color;
                text.color = new Color(textColor.r, textColor.g, textColor.b, 0.0f);
            }
        }
    }

    void Start()
    {
    }

    void Update()
    {
            if (fadeInProgress < 1.0f)
            {
                // speed is the fade length in seconds. With speed 2 at 60 frames a second, each
                // frame adds about 0.0083 and reaches 1 after 2 seconds; the clamp stops overshoot
                // on the last frame.
                fadeInProgress += Time.deltaTime / speed;
                if (fadeInProgress > 1.0f)
                {
                    fadeInProgress = 1.0f;
                }

                if (image != null)
                {
                    image.color = new Color(imageColor.r, imageColor.g, imageColor.b, fadeInProgress);
                }

                if (text != null)
                {
                    text.color = new Color(textColor.r, textColor.g, textColor.b, fadeInProgress);
                }
            }
    }
}
