/*
 * Links a resource ticket to a targetable object and saves both as IDs: the target as a string and
 * the ticket as an int. LoadSaveData restores nothing; both references are resolved later in
 * BindSaveData, by the target lookup helper and the economy manager's ticket database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class GroundResourceContractSaveData : ISerializableItem
{
    public string targetID;
    public int ticketID;
}

public class GroundResourceContract : ISerializable
{
    public IAITargetable target;
    public ResourceTicket ticket;

    #region Save/Load

    public ISerializableItem Serialize()
    {
        GroundResourceContractSaveData saveData = new GroundResourceContractSaveData();

        // Both the target and the ticket must be non-null here, since their IDs are read directly.
        saveData.targetID = target.GetID();
        saveData.ticketID = ticket.GetNumID();

        return saveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        GroundResourceContractSaveData result = (GroundResourceContractSaveData)saveData;



        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        GroundResourceContractSaveData result = (GroundResourceContractSaveData)saveData;

        // Both objects must already be findable by their saved IDs when binding runs.
        target = Utils.GetTargetableByID(result.targetID);
        ticket = EconomyManager.instance.resourceTicketDB.GetItemByID(result.ticketID);

        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    #endregion
}
