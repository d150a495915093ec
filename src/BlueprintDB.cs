/*
 * Keeps blueprints in an ObjectDB, rebuilding each saved entry through BlueprintManager.
 */
using UnityEngine;

public class BlueprintDB : ObjectDB<Blueprint, BlueprintSaveData>
{
    protected override Blueprint RestoreObject(BlueprintSaveData saveData)
    {
        return BlueprintManager.instance.RestoreBlueprint(saveData);
    }
}
