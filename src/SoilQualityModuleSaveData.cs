/*
 * Serializable list of soil quality values for save data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoilQualityModuleSaveData : ISerializableItem
{
    public List<float> currentSoilQuality;
}
