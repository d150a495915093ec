/*
 * Keeps decorations in an ObjectDB; on load, the saved int is cast to DecorationName to pick the
 * asset that rebuilds the instance.
 */
using UnityEngine;

public class DecorationDB : ObjectDB<Decoration, DecorationSaveData>
{
    protected override Decoration RestoreObject(DecorationSaveData saveData)
    {
        return BuildManager.instance.decorationAssetLibrary[(DecorationName)saveData.decorationName].RestoreInstanceOf(saveData);
    }
}
