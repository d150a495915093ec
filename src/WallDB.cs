/*
 * Keeps walls in an ObjectDB; the saved wallType is cast to WallName to pick the asset that
 * rebuilds the instance.
 */
using UnityEngine;

public class WallDB : ObjectDB<Wall, WallSaveData>
{
    protected override Wall RestoreObject(WallSaveData saveData)
    {
        return BuildManager.instance.wallAssetLibrary[(WallName)saveData.wallType].RestoreInstanceOf(saveData);
    }
}
