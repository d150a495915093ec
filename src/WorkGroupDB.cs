/*
 * Keeps work groups in an ObjectDB, rebuilding each saved group through NPCManager.
 */
using UnityEngine;

public class WorkGroupDB : ObjectDB<WorkGroup, WorkGroupSaveData>
{
    protected override WorkGroup RestoreObject(WorkGroupSaveData saveData)
    {
        return NPCManager.instance.RestoreWorkGroup(saveData);
    }
}
