/*
 * Keeps structures in an ObjectDB, rebuilt from their asset library entries, and lists structures
 * of one kind.
 */
using System.Collections.Generic;
using UnityEngine;

public class StructureDB : ObjectDB<Structure, StructureSaveData>
{
    protected override Structure RestoreObject(StructureSaveData saveData)
    {
        // VersionPatchUtilities decides whether a saved structure kind is still loaded. When it is
        // not, RestoreObject returns null instead of an instance.
        if (VersionPatchUtilities.ShouldLoadStructure((StructureName)saveData.structureName))
        {
            return BuildManager.instance.structureAssetLibrary[(StructureName)saveData.structureName].RestoreInstanceOf(saveData);
        }

        
        return null;
    }

    /// <summary>
    /// Matches on the structure's asset name and reads the dictionary directly rather than a copy,
    /// so the database must not change while this runs.
    /// </summary>
    public List<Structure> GetStructuresByType(StructureName structureName)
    {
        List<Structure> output = new List<Structure>();
        foreach (var element in db)
        {
            if (element.Value.GetStructureAsset().structureName == structureName)
            {
                output.Add(element.Value);
            }
        }

        return output;
    }
}
