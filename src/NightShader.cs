/*
 * Tints a 2D URP light by night and cloud cover on every game minute. Start registers OnMinuteTick
 * with the game manager and runs it once straight away. Each call turns the world's night progress
 * into a 0 to 1 multiplier and reads the weather manager's cloudiness multiplier. It then builds
 * an HSV colour whose hue, saturation and value shift with both multipliers.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class NightShader : MonoBehaviour
{
    [SerializeField]
    Light2D light2D;

    /// <summary>
    /// Fraction of the night spent fading in, and again fading out; with 0.3 the first and last 30%
    /// of the night ramp, while the middle 40% holds full strength.
    /// </summary>
    float transitionPercentage = 0.3f;

    [Header("Night")] 
    public float nightSaturation = 0.6f;
    public float nightValueReduction = 0.3f;

    [Header("WeatherEffect")]
    public float weatherEffectCloudMaxSaturation = 0.2f;
    public float weatherEffectCloudMaxValueReduction = 0.1f;

    void Start()
    {
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        // Applies the tint at once so the light matches the loaded time before the first tick
        // arrives; the handler does not use its minutesPassed argument.
        OnMinuteTick(WorldTime.GetMinutesOfHour(GameManager.instance.GetWorldTime()), 1);
    }

    /// <summary>
    /// Maps night progress onto a trapezoid: progress 0.15 gives 0.15 / 0.3 = 0.5, progress 0.5
    /// gives 1, and progress 0.85 gives (1 - 0.85) / 0.3 = 0.5.
    /// </summary>
    float GetNightProgressMultiplier() {
        float nightProgress = WorldTime.GetNightProgress(GameManager.instance.GetWorldTime());

        float nightProgressMultiplier = 0f;
        
        // A progress of exactly 0 counts as daytime and gives no tint.
        if (nightProgress == 0)
        {
            nightProgressMultiplier = 0f;
        }
        else if (nightProgress < transitionPercentage)
        {
            nightProgressMultiplier = (nightProgress) / transitionPercentage;
        }
        else if (nightProgress < 1f - transitionPercentage)
        {
            nightProgressMultiplier = 1f;
        }
        else
        {
            nightProgressMultiplier = (1f - nightProgress) / transitionPercentage;
        }

        return nightProgressMultiplier;
    }

    void OnMinuteTick(uint minutes, uint minutesPassed) {

        float nightProgressMultiplier = GetNightProgressMultiplier();
        float weatherEffectCloudinessMultipler = WeatherManager.instance.GetWeatherEffectCloudinessMultiplier();

        //Hue
        float hue = 50f / 360f -
            (0.5f * nightProgressMultiplier);
        // Hue starts at 50 of 360 degrees and drops by half the colour wheel at full night; a
        // negative result wraps around, so multiplier 1 gives 0.139 - 0.5 = -0.361, which becomes
        // 0.639.
        if (hue < 0) {
            hue = 1f + hue;
        }

        // Night and cloud saturation add together and are not clamped here; at full night with a
        // cloud multiplier of 1, the defaults give 0.6 + 0.2 = 0.8.
        float finalSat = (nightSaturation * nightProgressMultiplier) +
            (weatherEffectCloudMaxSaturation * weatherEffectCloudinessMultipler);


        //Using VALUE channel ATM because we want dimming effect
        //Invert the value, because the more 'white' the value is,
        // the darker the dimming is
        float finalValue = 1f - (nightValueReduction * nightProgressMultiplier
            + weatherEffectCloudMaxValueReduction * weatherEffectCloudinessMultipler);

        // With the defaults, full night and a cloud multiplier of 1 give value 1 - (0.3 + 0.1) =
        // 0.6; daylight with no cloud gives saturation 0 and value 1, which is white.
        Color newColor = Color.HSVToRGB(hue, finalSat, finalValue);
        light2D.color = newColor;
    }
}
