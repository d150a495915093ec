/*
 * Drives a per-instance cloud overlay material from game time, weather and camera zoom. Start
 * copies the material, so the shader values set here leave the shared asset unchanged, then
 * subscribes to the game's seconds tick. Each tick pushes the world time, weather-scaled density
 * and speed, and two accumulated time counters. Each frame, Update fades the cloud colour in as
 * the orthographic camera zooms out.
 */
using UnityEngine;
using UnityEngine.UI;

public class Clouds : MonoBehaviour
{
    public RectTransform rectTransform;
    public Material cloudsMaterial;
    public Image cloudsImage;
    private static readonly int MainTex = Shader.PropertyToID("_CloudColor");
    private static readonly int Density = Shader.PropertyToID("_Density");
    private static readonly int Speed = Shader.PropertyToID("_Speed");
    private static readonly int CustomTime = Shader.PropertyToID("_CustomTime");
    private static readonly int CloudTime = Shader.PropertyToID("_CloudTime");
    private static readonly int ModificationTime = Shader.PropertyToID("_ModificationTime");

    private Camera mainCamera;
    public float minAnimationSpeed;
    public float maxAnimationSpeed;
    public float modificationSpeed;
    private float animationTime;
    private float modificationTime;
    private void Start()
    {
        mainCamera = CameraManager.instance.baseCamera;
        cloudsMaterial = new Material(cloudsMaterial);
        cloudsImage.material = cloudsMaterial;
        cloudsMaterial.SetFloat(Speed, 0);

        GameManager.instance.onSecondsTick.AddListener(OnSecondsTick);
    }
    public void SetSize(Vector2Int size)
    {
        rectTransform.sizeDelta = size;
    }
    private void OnSecondsTick(uint second, uint deltaSeconds)
    {
        cloudsMaterial.SetFloat(CustomTime, GameManager.instance.GetWorldTime());

        ActiveWeatherEffect activeWeatherEffect = WeatherManager.instance.GetActiveWeatherEffect();
        float t = 0;
        if (activeWeatherEffect != null)
        {
            t = activeWeatherEffect.currentAlpha;
        }

        // t is the active weather effect's alpha, or 0 with no effect. Lerp clamps it to 0..1, so
        // density moves from 1.9 down to 1.7 and speed from 0 to 0.4.
        cloudsMaterial.SetFloat(Density, Mathf.Lerp(1.9f, 1.7f, t));
        cloudsMaterial.SetFloat(Speed, Mathf.Lerp(0, 0.4f, t));

        // Both counters grow by the elapsed seconds times a rate, and weather pushes the animation
        // rate toward maxAnimationSpeed. Both are sent to the shader divided by 3600.
        animationTime += deltaSeconds * Mathf.Lerp(minAnimationSpeed, maxAnimationSpeed, t);
        modificationTime += deltaSeconds * modificationSpeed;
        cloudsMaterial.SetFloat(CloudTime, animationTime / 3600);
        cloudsMaterial.SetFloat(ModificationTime, modificationTime / 3600);
    }

    private void Update()
    {
        // These thresholds scale with screen height. At 1080 pixels, cameraBottom is 8.4375 and
        // cameraBottomFade is 33.75 minus 8.4375, or 25.3125. Alpha is therefore 0 up to an
        // orthographic size of about 21.09 and reaches 1 at 33.75, and it is clamped only below 0.
        float cameraBottom = Screen.height * 0.5f / 64f;
        float cameraBottomFade = Screen.height * 0.5f / 16f - cameraBottom;

        float cloudAlpha = (mainCamera.orthographicSize - cameraBottom - cameraBottomFade / 2) / (cameraBottomFade - cameraBottomFade / 2);
        if (cloudAlpha < 0)
        {
            cloudAlpha = 0;
        }


        cloudsMaterial.SetColor(MainTex, new Color(0.8f, 0.8f, 0.8f, 0.25f * cloudAlpha));
    }
}
