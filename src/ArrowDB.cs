/*
 * Keeps arrows in an ObjectDB, rebuilding each saved arrow through NPCManager.
 */
using UnityEngine;

public class ArrowDB : ObjectDB<Arrow, ArrowSaveData>
{
    protected override Arrow RestoreObject(ArrowSaveData saveData)
    {
        return NPCManager.instance.RestoreArrow(saveData);
    }
}
