/*
 * Represents a bare grid position as an AI target: a fixed access point, current and planned
 * reservations, and a timer value other code reads and writes. When an NPC occupies the spot it is
 * turned to face down and its visuals are tilted; leaving undoes the tilt. Only the plan
 * reservations and the timer are saved, and position and access point come from the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The direct reservers list is not part of this record, only the plan reservations and the timer.
/// </summary>
[System.Serializable]
public class LocationTargetableSaveData : ISerializableItem
{
    public AgentPlanReservableModuleSaveData agentPlanReservableModule;
    public float timePassed;
}

public class LocationTargetable : IAITargetable
{
    private Vector3Int positionInGrid;
    private AccessPoint accessPoint;
    /// <summary>
    /// Agents holding the spot now; planned holders are in agentPlanReservableModule.
    /// </summary>
    private List<AIAgent> reservers;
    float timePassed;
    AgentPlanReservableModule agentPlanReservableModule;

    public LocationTargetable(Vector3Int positionInGrid, AccessPoint accessPoint)
    {
        this.positionInGrid = positionInGrid;
        this.accessPoint = accessPoint;
        this.timePassed = 0;

        agentPlanReservableModule = new AgentPlanReservableModule();
        reservers = new List<AIAgent>();
    }

    public ISerializableItem Serialize()
    {
        LocationTargetableSaveData locationTargetableSaveData = new LocationTargetableSaveData();
        locationTargetableSaveData.agentPlanReservableModule = (AgentPlanReservableModuleSaveData)agentPlanReservableModule.Serialize();
        locationTargetableSaveData.timePassed = timePassed;
        return locationTargetableSaveData;
    }

    /// <summary>
    /// Fills an instance already built for this position; the plan module's references are resolved
    /// later in BindSaveData.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        LocationTargetableSaveData locationTargetableSaveData = (LocationTargetableSaveData)saveData;
        // MoveNext runs only the nested coroutine's first step.
        agentPlanReservableModule.LoadSaveData(locationTargetableSaveData.agentPlanReservableModule).MoveNext();
        timePassed = locationTargetableSaveData.timePassed;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        LocationTargetableSaveData locationTargetableSaveData = (LocationTargetableSaveData)saveData;
        agentPlanReservableModule.BindSaveData(locationTargetableSaveData.agentPlanReservableModule).MoveNext();
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        agentPlanReservableModule.AfterLoadingFinished().MoveNext();
        yield break;
    }

    public string GetTargetableDisplayName()
    {
        return LocalizationManager.GetUIText("GroundLocation");
    }

    /// <summary>
    /// Always the one access point given at construction, whatever the agent or starting position.
    /// </summary>
    public List<AccessPoint> GetAccessPoints(Vector3Int startingPos, AIAgent aiAgent)
    {
        List<AccessPoint> list = new List<AccessPoint>();
        list.Add(accessPoint);
        return list;
    }

    public Vector3Int GetPosInGrid()
    {
        return positionInGrid;
    }

    public List<Vector3Int> GetRotateToPosInGrid()
    {
        List<Vector3Int> list = new List<Vector3Int>();
        list.Add(positionInGrid);
        return list;
    }

    public bool IsReservingAccessPoints()
    {
        return true;
    }

    public List<AIAgent> GetReservers()
    {
        return new List<AIAgent>(reservers);
    }

    public void ReserveAsTarget(AIAgent aiAgent)
    {
        reservers.Add(aiAgent);
    }

    public void FreeAsTarget(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }

    public bool IsReserved()
    {
        return reservers.Count > 0;
    }

    public bool CanReserve()
    {
        return true;
    }

    /// <summary>
    /// The ID comes from the grid position with a POS_ prefix, which keeps it apart from ground
    /// tiles at the same cell.
    /// </summary>
    public string GetID()
    {
        return "POS_" + positionInGrid;
    }

    public int GetNumID()
    {
        return -1;
    }

    public void OnPrepareDestroyDBItem()
    {
    }

    public void OnDestroyDBItem()
    {
    }

    public float GetTimePassed()
    {
        return timePassed;
    }

    public void SetTimePassed(float timePassed)
    {
        this.timePassed = timePassed;
    }

    public IInventoryView GetInventory()
    {
        return null;
    }

    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.ReserveAsPlanTarget(agent, planStep);
    }

    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        agentPlanReservableModule.FreeAsPlanTarget(agent, planStep);
    }

    /// <summary>
    /// An agent other than ignoreAgent holding the spot now is enough. Otherwise the planned
    /// reservations decide.
    /// </summary>
    public bool IsOrHasPlannedReservers(AIAgent ignoreAgent)
    {
        foreach (var agent in reservers)
        {
            if (agent != ignoreAgent)
            {
                return true;
            }
        }

        return agentPlanReservableModule.HasPlannedReserver(ignoreAgent);
    }

    public List<AIAgent> GetCurrentAndPlannedReservers()
    {
        // This is very ugly, but we need another list for serialization where agents are always refs,
        // I could return list of IAITargetable and check contains, but this will be faster and simpler.
        var retList = agentPlanReservableModule.GetReservers();
        retList.AddRange(reservers);

        return retList;
    }

    /// <summary>
    /// Planned entries come first, then each current reserver with its current plan step's
    /// activity, or null if it has none.
    /// </summary>
    public List<ReserverWithActivity> GetCurrentAndPlannedReserversWithActivity()
    {
        List<ReserverWithActivity> retList = agentPlanReservableModule.GetReserversWithActivity();
        foreach (var r in reservers)
        {
            retList.Add(new ReserverWithActivity(r, r.CAPlanStep?.activity));
        }

        return retList;
    }

    public int GetMaxReservers()
    {
        return int.MaxValue;
    }

    public int GetWealthValue()
    {
        return 0;
    }

    public void MarkInaccessible()
    {
    }

    public bool IsMarkedInaccessible(uint worldTime)
    {
        return false;
    }

    public bool TriggersNotificationNotReached()
    {
        return false;
    }

    public Vector3Int GetNotificationPosition()
    {
        return GetPosInGrid();
    }

    public ISelectable GetSelectableFromTarget()
    {
        return null;
    }

    /// <summary>
    /// Only NPC agents are affected: they face down and their visuals tilt -45 degrees about the z
    /// axis. Other agent types are left unchanged.
    /// </summary>
    public void Occupy(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if (activeNPC != null)
        {
            activeNPC.SetFacingDirection(Utils.FacingDirection.R0_Down);
            activeNPC.RotateVisuals(Quaternion.Euler(0, 0, -45));
        }
    }

    /// <summary>
    /// Resets the NPC's rotation to zero, undoing the tilt applied in Occupy.
    /// </summary>
    public void Leave(AIAgent aiAgent)
    {
        ActiveNPC activeNPC = aiAgent.AIAgentType as ActiveNPC;
        if(activeNPC != null)
        {
            activeNPC.SetFacingDirection(Utils.FacingDirection.R0_Down);
            activeNPC.RotateVisuals(Quaternion.Euler(0, 0, 0));
        }
    }
}
