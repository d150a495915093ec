/*
 * Keeps resource tickets in an ObjectDB, rebuilding each saved ticket through EconomyManager.
 */
using UnityEngine;

public class ResourceTicketDB : ObjectDB<ResourceTicket, ResourceTicketSaveData>
{
    protected override ResourceTicket RestoreObject(ResourceTicketSaveData saveData)
    {
        return EconomyManager.instance.RestoreResourceTicket(saveData);
    }
}
