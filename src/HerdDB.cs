/*
 * Keeps herds in an ObjectDB, rebuilding each saved herd through AnimalManager.
 */
using UnityEngine;

public class HerdDB : ObjectDB<Herd, HerdSaveData>
{
    protected override Herd RestoreObject(HerdSaveData saveData)
    {
        return AnimalManager.instance.RestoreHerd(saveData);
    }
}
