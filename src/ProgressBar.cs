/*
 * Shows a bar that fills as game time passes. Begin sets the duration and start point and
 * activates the object, Update advances by the game-time delta each frame, and the object
 * deactivates once the duration is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public RectTransform bar;
    public Image barImage;
    public RectTransform rectTransform;

    public Canvas canvas;

    private float seconds;
    private float totalSeconds;

    public void Begin(float totalSeconds, float startingSecond = 0f) {
        this.totalSeconds = totalSeconds;
        this.seconds = startingSecond;

        this.bar.sizeDelta = new Vector2(0f, this.bar.sizeDelta.y);
        UpdateBar();

        this.gameObject.SetActive(true);
    }
    
    public void End() {
        this.gameObject.SetActive(false);
    }

    //Starts when panel appears/renders
    public void Start() {
        canvas = GetComponent<Canvas>();
        canvas.worldCamera = Camera.main;
        canvas.sortingOrder = 17;
    }

    void Update()
    {
        seconds += GameManager.instance.GetGameTimeSecondsDelta();

        if(seconds >= totalSeconds){
            this.gameObject.SetActive(false);
        } else {
            UpdateBar();
        }
    }

    private void UpdateBar(){
        this.bar.sizeDelta = new Vector2((rectTransform.sizeDelta.x - 2f) * (seconds/totalSeconds), bar.sizeDelta.y);
        // The hue runs from 0 to 100/360 as progress goes from 0 to 1, so the bar shifts from red
        // toward green; at half progress v is about 0.14.
        float v = (100f * (seconds/totalSeconds)) / 360f;
        barImage.color = Color.HSVToRGB(v, 1f, 1f);
    }
}
