/*
 * Keeps roofs in an ObjectDB; the saved roofType is cast to RoofName to pick the asset that
 * rebuilds the instance.
 */
using UnityEngine;

public class RoofDB : ObjectDB<Roof, RoofSaveData>
{
    protected override Roof RestoreObject(RoofSaveData saveData)
    {
        return BuildManager.instance.roofAssetLibrary[(RoofName)saveData.roofType].RestoreInstanceOf(saveData);
    }
}
