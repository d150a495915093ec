/*
 * Carries TerrainAutogenerator's tick counter and cell cursor between Serialize and LoadSaveData.
 */
using System;

[Serializable]
public class TerrainAutogeneratorSaveData : ISerializableItem
{
    public int secondsPassed;
    public int lastIndex;
}
