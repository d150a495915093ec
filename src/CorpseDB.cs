/*
 * Keeps corpses in an ObjectDB, restoring each saved entry through CorpseManager.
 */
using UnityEngine;

public class CorpseDB : ObjectDB<Corpse, CorpseSaveData>
{
    protected override Corpse RestoreObject(CorpseSaveData saveData)
    {
        return CorpseManager.instance.RestoreNPCCorpse(saveData);
    }
}
