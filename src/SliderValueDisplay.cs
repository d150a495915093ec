/*
 * Maps a slider's fraction onto the range minVal to maxVal. The mapped value is shown in a label,
 * and each change is raised again as a fraction through the class's own event.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class SliderValueEvent : UnityEvent<float> {}

public class SliderValueDisplay : MonoBehaviour
{
    public TMP_Text sliderLabel;
    public float minVal;
    public float maxVal;
    public bool integer = true;
    public Slider slider;
    public SliderValueEvent onValueChanged;

    void Awake() {
        // The event is created here, so listeners must be added after Awake.
        onValueChanged = new SliderValueEvent();
        slider.onValueChanged.AddListener((float a) =>{OnValueChanged(slider.value);});
        OnValueChanged(slider.value);
    }

    public void SetValue(int value) {
        if(value < minVal || value > maxVal)
            return;

        value -= (int)minVal;
        // This does not update the label directly; the label follows from the slider's own
        // onValueChanged when the value actually changes.
        slider.value = value / (maxVal - minVal);

    }

    //give values in absolute not in percentage
    public void SetValueAbsolute(float value) {
        if(value < minVal || value > maxVal)
            return;

        value -= minVal;
        float percentage = value / (maxVal - minVal);
        slider.value = percentage;
        SetLabel(percentage);
    }

    public void SetValueAbsoluteWithoutNotify(float value) {
        if(value < minVal || value > maxVal)
            return;

        value -= minVal;
        float percentage = value / (maxVal - minVal);
        // Updates both the slider and the label but fires neither the slider's event nor the
        // class's own event.
        slider.SetValueWithoutNotify(percentage);
        SetLabel(percentage);
    }

    public void SetPercentageValue(float value) {
        slider.value = value;
    }

    public float GetValue() {
        return slider.value;
    }

    //val is percentage
    public void OnValueChanged(float value) {
        SetLabel(value);
        onValueChanged.Invoke(value);
    }

    public void SetLabel(float value) {
        if(integer){
            // Example: min 10, max 20 and value 0.25 give 12.5, shown as 12 when integer is set,
            // because the cast truncates, and as 12.50 otherwise.
            int intVal = (int)((maxVal - minVal) * value + minVal);
            sliderLabel.text = intVal.ToString();
        } else {
            float floatVal = (maxVal - minVal) * value + minVal;
            sliderLabel.text = floatVal.ToString("F2");
        }
    }
}
