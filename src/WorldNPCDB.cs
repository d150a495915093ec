/*
 * Keeps world NPCs in an ObjectDB, restoring each through NPCManager.RestoreWorldNPC.
 */
using UnityEngine;

public class WorldNPCDB : ObjectDB<WorldNPC, WorldNPCSaveData>
{
    protected override WorldNPC RestoreObject(WorldNPCSaveData saveData)
    {
        return NPCManager.instance.RestoreWorldNPC(saveData);
    }
}
