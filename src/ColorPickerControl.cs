/*
 * Drives an HSV color picker in which the hue slider, the saturation/value square, the hex field
 * and the preset buttons all feed the three current HSV fields. Each change ends in
 * UpdateCurrentColor, which rebuilds the RGB color, shows it, writes its hex code and passes it to
 * the updateColor delegate. Init must run first, because it wires the listeners and creates both
 * textures that later calls draw into.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ColorPickerControl : MonoBehaviour
{
    public UnityEvent OnColorPickerDestroyed;

    public float currentHue, currentSaturation, currentValue;

    public RawImage hueImage, saturationValueImage;
    public Image outputImage;
    public Slider hueSlider;
    public TMP_InputField hexInputField;

    public SVImageControl svImageControl;

    private Texture2D hueTexture, saturationValueTexture;

    public RectTransform presetColorsParent;
    public Button presetColorPrefab;

    public Button confirmColorEdit;

    public UpdateColorDelegate updateColor;

    public void Init(Color initialColor, UpdateColorDelegate updateColorDelegate)
    {
        // Assigned before anything else because the SetColor call below already invokes this
        // delegate.
        updateColor = updateColorDelegate;

        hueSlider.onValueChanged.AddListener(delegate { UpdateHueValue(hueSlider.value); });
        hexInputField.onEndEdit.AddListener(delegate { OnHexInputChanged(hexInputField.text); });

        // A strip one pixel wide where row i holds hue i/16 at full saturation and value, so row 8
        // is hue 0.5.
        hueTexture = new Texture2D(1, 16);
        hueTexture.wrapMode = TextureWrapMode.Clamp;
        hueTexture.name = "HueTexture";

        for (int i = 0; i < hueTexture.height; i++)
        {
            hueTexture.SetPixel(0, i, Color.HSVToRGB((float)i / hueTexture.height, 1, 1));
        }

        hueTexture.Apply();
        hueImage.texture = hueTexture;

        // Created before SetColor, which redraws this texture through UpdateHueValue.
        saturationValueTexture = new Texture2D(16, 16);
        saturationValueTexture.wrapMode = TextureWrapMode.Clamp;
        saturationValueTexture.name = "SaturationValueTexture";
        saturationValueImage.texture = saturationValueTexture;

        SetColor(initialColor);

        foreach (Color color in Utils.GetColorPickerPresetColors())
        { 
            Button presetColor = Instantiate(presetColorPrefab.gameObject, presetColorsParent).GetComponent<Button>();
            // A foreach gives each iteration its own color variable, so each button's lambda sets
            // its own preset.
            presetColor.onClick.AddListener(() => { SetColor(color); });
            presetColor.GetComponent<Image>().color = color;
            presetColor.gameObject.SetActive(true);
        }

        confirmColorEdit.onClick.AddListener(delegate { OnConfirmColorEdit(); });
    }

    public void OnConfirmColorEdit()
    {
        OnColorPickerDestroyed.Invoke();
        Destroy(this);
    }

    public void SetColor(Color color)
    {
        Color.RGBToHSV(color, out currentHue, out currentSaturation, out currentValue);

        // SetValueWithoutNotify keeps the slider listener from running UpdateHueValue a second
        // time, since it is called once explicitly below.
        hueSlider.SetValueWithoutNotify(currentHue);
        svImageControl.MovePickerToMatchColor(currentSaturation, currentValue);
        UpdateHueValue(currentHue);
    }

    public void UpdateCurrentColor()
    {
        Color newColor = Color.HSVToRGB(currentHue, currentSaturation, currentValue);
        outputImage.color = newColor;
        hexInputField.text = ColorUtility.ToHtmlStringRGB(newColor);
        updateColor(newColor);
    }

    public void OnPickerMovedPosition(float saturation, float value)
    {
        currentSaturation = saturation;
        currentValue = value;
        UpdateCurrentColor();
    }

    public void UpdateHueValue(float value)
    {
        currentHue = value;

        for (int y = 0; y < saturationValueTexture.height; y++)
        {
            for (int x = 0; x < saturationValueTexture.width; x++)
            {
                // x maps to saturation and y to value, each as pixel/16, so pixel (8, 4) gets
                // saturation 0.5 and value 0.25.
                saturationValueTexture.SetPixel(x, y, Color.HSVToRGB(currentHue, (float)x / saturationValueTexture.width, (float)y / saturationValueTexture.height));
            }
        }

        saturationValueTexture.Apply();
        UpdateCurrentColor();
    }

    public void OnHexInputChanged(string value)
    {
        // Shorter input is rejected by refocusing the field, and text that fails to parse leaves
        // the color unchanged.
        if (value.Length < 6)
        {
            hexInputField.Select();
            return;
        }

        // The field holds the hex code without '#', so it is added back for parsing; FF8000
        // becomes #FF8000.
        if(ColorUtility.TryParseHtmlString("#" + value, out Color newCol))
        {
            SetColor(newCol);
        }
    }
}
