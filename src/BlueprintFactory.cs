using UnityEngine;

public class BlueprintFactory {
    private BlueprintDB db;

    public BlueprintFactory(BlueprintDB db) {
        this.db = db;
    }

    /// <summary>
    /// Called when player selects a placeable and hit the validated cell
    /// </summary>
    /// <param name="buildableObjectAsset"></param>
    /// <param name="position"></param>
    /// <param name="rotation"></param>
    /// <param name="visualVariationID"></param>
    public Blueprint SpawnBlueprint(IBuildableObjectAsset buildableObjectAsset, Vector3Int position, int rotation, int visualVariationID) {
        // instantiate gameobject
        Blueprint newBlueprint = new Blueprint();
        // set the reference for ghost sprite shader
        int placementIndex = 0;
        // Only decorations have rotation-dependent placement; other assets use index 0.
        if(buildableObjectAsset is DecorationAsset decoAsset) {
            placementIndex = decoAsset.GetPlacementIndex(rotation);
        }

        newBlueprint.Spawn(buildableObjectAsset, position, rotation, visualVariationID, placementIndex);
        // register as DB member
        newBlueprint.id = db.GetNewID();
        db.AddToDB(newBlueprint.id, newBlueprint);

        return newBlueprint;
    }

    /// <summary>
    /// Keeps the saved id and does not add the blueprint to the DB here.
    /// </summary>
    public Blueprint RestoreBlueprint(BlueprintSaveData blueprintSaveData) {
        Blueprint blueprint = new Blueprint();
        blueprint.id = blueprintSaveData.id;

        blueprint.LoadSaveData(blueprintSaveData).MoveNext();

        return blueprint;
    }
}
