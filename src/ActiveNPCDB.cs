/*
 * Keeps active NPCs in an ObjectDB, rebuilding each saved entry through
 * NPCManager.RestoreActiveNPC.
 */
using UnityEngine;

public class ActiveNPCDB : ObjectDB<ActiveNPC, ActiveNPCSaveData>
{
    protected override ActiveNPC RestoreObject(ActiveNPCSaveData saveData)
    {
        return NPCManager.instance.RestoreActiveNPC(saveData);
    }
}
