/*
 * Serializable weather state: a minute counter, temperature, weather effect and soil quality
 * module data, and the climate type as an int.
 */
using UnityEngine;
using Debuffs;
using static WorldManager;

[System.Serializable]
public class WeatherManagerSaveData : ISerializableItem
{
    public int previousMinutes;
    public TemperatureModuleSaveData temperatureModuleSaveData;
    public ActiveWeatherEffectSaveData activeWeatherEffectSaveData;
    public SoilQualityModuleSaveData soilQualityModuleSaveData;
    public int climateType;
}
