/*
 * Pulses two UI images every frame and periodically pops one of them in scale. The tinted image's
 * alpha and green channel and the second image's blue channel follow the same sine of Time.time *
 * 4, which repeats about every 1.57 seconds. After 2 seconds of idle time the tinted image jumps
 * to scale 5 and eases back to 1. Notify starts the same ease from scale 10 and restarts the idle
 * timer. The second image's color is saved on enable and put back on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ElementGlowAnimator : MonoBehaviour
{
    bool animated = true;

    public Image image;
    public Image UIImage;

    Color originalColor;

    float currentScale = 0;
    float scalingVelocity = 0;

    float resetTimer = 0;

    void Update()
    {
        // Alpha spans 0.2 to 1.0 and green spans 0.7 to 0.9 with red fixed at 1, giving a yellow
        // to orange glow.
        float colorWhiteInterval = 0.6f + (Mathf.Sin(Time.time * 4) * 0.4f);
        float colorIntervalYellow = 0.8f + (Mathf.Sin(Time.time * 4) * 0.1f);
        if (image != null)
        {
            image.color = new Color(1, colorIntervalYellow, 0, colorWhiteInterval);
        }

        // Blue swings from 1 down to 0, so the second image moves between white and yellow.
        float colorIntervalEmission = 0.5f + (Mathf.Sin(Time.time * 4) * 0.5f);
        if (UIImage != null)
        {
            UIImage.color = new Color(1, 1, 1 - colorIntervalEmission, 1);
        }

        // A false animated flag marks an ease in progress, and the idle timer does not advance
        // during it.
        if (!animated && currentScale > 1)
        {
            currentScale = Mathf.SmoothDamp(currentScale, 1, ref scalingVelocity, 0.25f);
            // SmoothDamp only approaches its target, so at 1.1 the scale snaps to 1 to end the
            // ease.
            if (currentScale < 1.1f)
            {
                currentScale = 1;
                animated = true;
            }

            image.transform.localScale = new Vector3(currentScale, currentScale, 1);
        }
        else
        {
            resetTimer += Time.deltaTime;
            if (resetTimer > 2)
            {
                currentScale = 5;
                resetTimer = 0;
                animated = false;
            }
        }
    }

    public void Notify()
    {
        currentScale = 10;
        resetTimer = 0;
        animated = false;
    }

    public void OnEnable()
    {
        if (UIImage != null)
        {
            originalColor = UIImage.color;
        }
    }

    public void OnDisable()
    {
        if (UIImage != null)
        {
            UIImage.color = originalColor;
        }
    }
}
