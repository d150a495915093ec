/*
 * Keeps zones in an ObjectDB, restored through BuildManager.RestoreZone, and lists zones by asset
 * type or by whether they are owned.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoneDB : ObjectDB<Zone, ZoneSaveData>
{
    protected override Zone RestoreObject(ZoneSaveData saveData)
    {
        return BuildManager.instance.RestoreZone(saveData);
    }


    /// <summary>
    /// Compares each zone's asset zoneName with the requested type. It iterates the dictionary
    /// directly, so zones must not be added or removed during the call.
    /// </summary>
    public List<Zone> GetZonesByType(ZoneName zoneType)
    {
        List<Zone> output = new List<Zone>();
        foreach (var element in this.db)
        {
            if (element.Value.GetZoneAsset().zoneName == zoneType)
            {
                output.Add(element.Value);
            }
        }

        return output;
    }

    /// <summary>
    /// Returns zones for which IsOwned is false. Like GetZonesByType, it reads the live dictionary
    /// rather than a copy.
    /// </summary>
    public List<Zone> GetZonesWithoutOwner()
    {
        List<Zone> output = new List<Zone>();
        foreach (var element in this.db)
        {
            if (!element.Value.IsOwned())
            {
                output.Add(element.Value);
            }
        }

        return output;
    }
}
