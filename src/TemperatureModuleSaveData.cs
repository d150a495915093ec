/*
 * Serializable save record holding a list of temperature values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TemperatureModuleSaveData : ISerializableItem
{
    public List<float> currentTemperature;
}
