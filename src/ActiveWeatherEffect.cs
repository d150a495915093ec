/*
 * Tracks one weather effect's timing (start hour, elapsed and total minutes), its rotation, its
 * active flag and its fade alpha. Serialize copies the six timing fields into
 * ActiveWeatherEffectSaveData, and LoadSaveData copies them back. The animation fields and
 * currentAlpha are not saved, so AfterLoadingFinished rebuilds the alpha from the restored
 * minutes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.Serialization;

[Serializable]
public class ActiveWeatherEffectSaveData : ISerializableItem
{
    /// <summary>
    /// Written from ActiveWeatherEffect.weatherEffectTypeIndex; the field name differs between the
    /// two classes.
    /// </summary>
    public int weatherEffectIndex;
    public int startingHour;
    public int passedMinutes;
    public int lengthInMinutes;
    public float rotation;
    public bool isActive;
}
public class ActiveWeatherEffect : ISerializable
{
    public int weatherEffectTypeIndex;
    public int startingHour;
    public int passedMinutes;
    public int lengthInMinutes;
    public float rotation;
    public bool isActive = false;
    /// <summary>
    /// Derived value, not saved. It is set only by CalculateCurrentAlpha.
    /// </summary>
    public float currentAlpha = 0.0f;

    public float animatedTimePrimary = 0.0f;
    public float animatedTimeSecondary = 0.0f;
    public bool animatedBurstActive = false;
    public float burstAnimatedRotation = 0.0f;
    public float animatedBurstMagnitude = 0.0f;
    public float animatedBurstLengthSeconds = 0.0f;
    public float burstAnimatedTimeSeconds = 0.0f;


    public ISerializableItem Serialize()
    {
        ActiveWeatherEffectSaveData saveData = new ActiveWeatherEffectSaveData();
        saveData.weatherEffectIndex = weatherEffectTypeIndex;
        saveData.startingHour = startingHour;
        saveData.passedMinutes = passedMinutes;
        saveData.lengthInMinutes = lengthInMinutes;
        saveData.rotation = rotation;
        saveData.isActive = isActive;
        return saveData;
    }
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        ActiveWeatherEffectSaveData s = (ActiveWeatherEffectSaveData)saveData;
        weatherEffectTypeIndex = s.weatherEffectIndex;
        startingHour = s.startingHour;
        passedMinutes = s.passedMinutes;
        lengthInMinutes = s.lengthInMinutes;
        rotation = s.rotation;
        isActive = s.isActive;
        yield break;
    }
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        yield break;
    }
    public IEnumerator AfterLoadingFinished()
    {
        CalculateCurrentAlpha();
        yield break;
    }

    /// <summary>
    /// Fades in linearly over the first weatherEffectsFadeInOutMinutes, fades out over the last
    /// ones, and stays at 1 in between. Example with a 30-minute fade and a 120-minute length: 10
    /// passed minutes gives 10/30 ≈ 0.33; 100 passed minutes leaves 20 and gives 20/30 ≈ 0.67.
    /// Fade-in is checked first, so it wins when an effect is shorter than two fades.
    /// </summary>
    public void CalculateCurrentAlpha()
    {
        float alpha = 1.0f;
        WeatherData weatherData = WeatherManager.instance.weatherData;
        if (passedMinutes < weatherData.weatherEffectsFadeInOutMinutes)
        {
            alpha = passedMinutes / (float)weatherData.weatherEffectsFadeInOutMinutes;
        }
        else if (lengthInMinutes - passedMinutes < weatherData.weatherEffectsFadeInOutMinutes)
        {
            alpha = (lengthInMinutes - passedMinutes) / (float)weatherData.weatherEffectsFadeInOutMinutes;
        }
        currentAlpha = alpha;
    }
}
