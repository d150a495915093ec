/*
 * Keeps trash piles in an ObjectDB, rebuilding each saved one through EconomyManager.
 */
using UnityEngine;

public class TrashpileDB : ObjectDB<Trashpile, TrashpileSaveData>
{
    protected override Trashpile RestoreObject(TrashpileSaveData saveData)
    {
        return EconomyManager.instance.RestoreTrashpile(saveData);
    }
}
