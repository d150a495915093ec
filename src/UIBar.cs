/*
 * Draws a fill bar for a value from 0 to 1, coloring the main image by a gradient while a red
 * preview image marks a reference level. Values can be set directly or animated over two seconds.
 * When a desk screen is given, an animated change waits for that screen's onDialogueOpen.
 * SetBarPreview01 and StopPreview show a tentative value for a time and then restore the previous
 * one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBar : MonoBehaviour
{
    public Image barPreview;
    public Image image;

    public Gradient barGradientOverTime;

    private UIDeskScreen deskScreen;

    private Coroutine routine;
    public float currentPercentage;

    private float fromPercentage;
    private float toPercentage;
    private float beforePreviewPercentage;

    /// <summary>
    /// Marks a pending animation. Animate clears it, so each requested change animates at most
    /// once.
    /// </summary>
    private bool withAnimate;

    public void Init(UIDeskScreen deskScreen){
        this.deskScreen = deskScreen;
        this.barPreview.color = Color.red;
        if(deskScreen != null){
            deskScreen.onDialogueOpen.AddListener(Animate);
        }
    }

    private void OnDestroy() {
        if(deskScreen != null){
            deskScreen.onDialogueOpen.RemoveListener(Animate);
        }
    }

    //-1 is min 1 is max
    public void SetBarValue11(float value, bool withAnimate = false) {
        SetBarValue01(Convert11to01(value), withAnimate);
    }

    //0 is min 1 is max;
    public void SetBarValue01(float value, bool withAnimate = false) {
        if(routine != null){
            StopCoroutine(routine);
        }

        value = Mathf.Clamp(value, 0f, 1f);
        beforePreviewPercentage = value;
        // The 0.02 floor keeps a sliver visible even at zero.
        this.barPreview.fillAmount = Mathf.Max(0.02f, beforePreviewPercentage);
        this.withAnimate = withAnimate;
        if(withAnimate){
            fromPercentage = currentPercentage;
            toPercentage = value;
            // Without a desk screen there is no dialogue event to wait for, so the animation
            // starts at once.
            if(deskScreen == null){
                Animate();
            }
        } else {
            UpdateBar(value);
        }
    }

    private float Convert11to01(float value) {
        // Example: -1 maps to 0, 0 to 0.5 and 1 to 1; inputs outside -1 to 1 are clamped first.
        return ((Mathf.Clamp(value,-1f, 1f)) + 1)/2f;
    }

    //-1 is min 1 is max
    public void SetBarPreview11(float value) {
        SetBarPreview01(Convert11to01(value));
    }

    //0 is min 1 is max;
    public void SetBarPreview01(float value) {
        value = Mathf.Clamp(value, 0f, 1f);

        // The current level is kept so StopPreview can restore it, and the preview image marks
        // that level while the main image shows the tentative value.
        beforePreviewPercentage = currentPercentage;
        this.barPreview.fillAmount = Mathf.Max(0.02f, beforePreviewPercentage);

        UpdateBar(value);
    }

    public void StopPreview() {
        UpdateBar(beforePreviewPercentage);
    }

    private void UpdateBar(float toValue) {
        currentPercentage = toValue;
        image.color = barGradientOverTime.Evaluate(toValue);
        this.image.fillAmount = Mathf.Max(0.02f, toValue);
    }

    private void Animate() {
        if(routine != null){
            StopCoroutine(routine);
        }

        if(withAnimate){
            withAnimate = false;
            routine = StartCoroutine(AnimateRoutine(fromPercentage, toPercentage));
        }
    }

    private IEnumerator AnimateRoutine(float fromPercentage, float toPercentage) {
        float animateTime = 2f;
        float timer = 0f;
        float time = 0f;
        while(timer < animateTime){
            time = Mathf.Lerp(fromPercentage, toPercentage, timer/animateTime);
            UpdateBar(time);
            yield return null;
            timer += Time.deltaTime;
        }
        // Sets the exact target, because the loop exits before the lerp fraction reaches 1.
        UpdateBar(toPercentage);
    }
}
