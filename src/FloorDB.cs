/*
 * Keeps floors in an ObjectDB; the saved floorType is cast to FloorName to pick the asset that
 * rebuilds the instance.
 */
using UnityEngine;

public class FloorDB : ObjectDB<Floor, FloorSaveData>
{
    protected override Floor RestoreObject(FloorSaveData saveData)
    {
        return BuildManager.instance.floorAssetLibrary[(FloorName)saveData.floorType].RestoreInstanceOf(saveData);
    }
}
