/*
 * Base for agent goals used by the GOAP planner. Each goal carries a name, desired world states
 * split into real and decoy lists, planned resource production, an optional zone and organization,
 * and a subclass-computed priority. Save and load follow the ISerializable phases: Serialize
 * writes the name, timestamp and zone ID, LoadSaveData restores the plain values, and BindSaveData
 * later resolves the zone ID through the zone database. CalculateResourceProductionPriority gives
 * subclasses a priority curve driven by how far a zone's produced ratio lies from its target
 * ratio.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AIGoalSaveData : ISerializableItem
{
    /// <summary>
    /// A value of -1 stands for a goal without a zone, and BindSaveData skips the lookup in that
    /// case.
    /// </summary>
    public int zoneID;
    public float priorityTimestamp;
    public string goalName;
}
public abstract class AIGoal : ISerializable
{
    // Special Cooperative goal methods

    // Normal
    // >> CalculatePriority (also depends on random for variability)
    // >> Execute

    // Cooperative
    // >> CalculatePriority (also depends on random for variability)
    // >> Wait for partner till TestCooperativePriority is finished 

    // if TestCooperativePriority succeeded:
    /// >> IfSatisfied('see below')


    // else:
    /// >> CalculatePriority (has still priority but is Individual now)
    /// >> Execute

    // IfSatisfied in initiator:
    /// >> Reserve(initiator partner)
    /// >> Execute (but in initiator mode only Wait For Partner + do further preparations for satisfying (for example: go find target))

    // Execute in checker partner:
    /// >> Reserve(initiator partner)
    /// >> Execute (but Wait For Partner)

    // CalculatePriority in initiator:
    /// >> check for things that the preparations require
    /// >> -1 if not fulfillable (not -1 because the requirements can be fulfilled afterwards)
    /// >> CalculatePriority of initiator (but only of cooperative goals (? else would possibly restart with priority > 0 --> IfSatisfied needs only individual goals that have a priority < 0))

    private List<Tuple<string, bool>> goalStates;
    /// <summary>
    /// HasGoalState searches only this list. goalStates receives entries only when AddGoalState is
    /// called with isDecoy false, because the default adds a decoy state.
    /// </summary>
    private List<Tuple<string, bool>> goalDecoyStates;

    protected AIGoalPriorityLayer priorityLayer;

    protected string goalName;

    protected List<ResourceVector2IntTuple> goalProduction;// Value: remaining amount that can be produced

    protected Sprite speechBubbleIcon;

    protected Zone zone;
    /// <summary>
    /// Neither the organization nor the goal states or production are written by Serialize. Only
    /// the name, timestamp and zone survive a save.
    /// </summary>
    private ActiveOrganization ActiveOrganization;

    protected float priorityTimestamp;

    // abstract goals cannot have attributes, so a virtual method has to do
    public virtual AIGoalGroup GoalGroup { get { return AIGoalGroup.None; } }
    public virtual ResourceFlowTargetType firstResourceFlowTarget { get { return ResourceFlowTargetType.Agent; } }

    public virtual bool ForbidStoreAwayBeforeRunning
    {
        get { return false; }
    }
    public virtual bool TryForbidStoreAwayAfterCompletionOnSameGoalType
    {
        get { return true; }
    }
    public virtual bool TryForbidStoreAwayAfterCompletionOrFailureOnSameGoalType
    {
        get { return false; }
    }

    public virtual bool CanBeMountedWhileExecuting { get { return false; } }

    public virtual CurrentGoalBonusUsage currentGoalBonusUsage { get { return CurrentGoalBonusUsage.Always; } }

    public abstract float CalculatePriority(AIAgent aiAgent);
    public string GetGoalName()
    {
        return goalName;
    }
    public List<Tuple<string, bool>> GetGoalStates()
    {
        return goalStates;
    }
    public List<Tuple<string, bool>> GetGoalDecoyStates()
    {
        return goalDecoyStates;
    }

    public List<ResourceVector2IntTuple> GetGoalProduction()
    {
        return goalProduction;
    }

    public AIGoalPriorityLayer GetPriorityLayer()
    {
        return priorityLayer;
    }
    public Zone GetZone()
    {
        return zone;
    }
    public bool IsZoneGoal()
    {
        return zone != null;
    }
    public void SetZone(Zone zone)
    {
        this.zone = zone;
    }
    public ActiveOrganization GetOrganization()
    {
        return this.ActiveOrganization;
    }
    public bool IsFamilyGoal()
    {
        return this.ActiveOrganization != null;
    }

    public virtual Sprite GetSpeechBubbleIcon()
    {
        return speechBubbleIcon;
    }

    /// <summary>
    /// Both state lists and the production list start empty here, so the getters never return null.
    /// </summary>
    public AIGoal(Zone zone = null, ActiveOrganization activeOrganization = null)
    {
        this.zone = zone;
        this.ActiveOrganization = activeOrganization;
        goalProduction = new List<ResourceVector2IntTuple>();
        this.goalStates = new List<Tuple<string, bool>>();
        this.goalDecoyStates = new List<Tuple<string, bool>>();
    }

    // ------------------------------

    public ISerializableItem Serialize()
    {
        AIGoalSaveData saveData = new AIGoalSaveData();
        saveData.priorityTimestamp = priorityTimestamp;

        if (zone != null)
        {
            saveData.zoneID = zone.GetNumID();
        }
        else
        {
            // -1 is the marker that BindSaveData checks before looking up a zone.
            saveData.zoneID = -1;
        }

        saveData.goalName = goalName;

        return saveData;
    }

    /// <summary>
    /// Restores only plain values. The zone reference is resolved later in BindSaveData from the
    /// stored ID.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        AIGoalSaveData data = (AIGoalSaveData)saveData;
        priorityTimestamp = data.priorityTimestamp;
        goalName = data.goalName;
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        AIGoalSaveData data = (AIGoalSaveData)saveData;

        if (data.zoneID != -1)
        {
            zone = BuildManager.instance.zoneDB.GetItemByID(data.zoneID);
        }

        yield break;
    }

    public void InitData()
    {
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    // ------------------------------

    public bool HasGoalState(string goalState)
    {
        foreach (Tuple<string, bool> candidateGoalState in goalDecoyStates)
        {
            if (candidateGoalState.first.Equals(goalState))
            {
                return true;
            }
        }
        return false;
    }

    protected void AddGoalState(string stateName, bool goalVal = true, bool isDecoy = true)
    {
        Tuple<string, bool> newGoalState = new Tuple<string, bool>(stateName, goalVal);
        if (isDecoy)
        {
            goalDecoyStates.Add(newGoalState);
        }
        else
        {
            goalStates.Add(newGoalState);
        }
    }

    protected void AddProduceGoalState( ResourceName resourceName)
    {
        // The state name is "NPC_produce" followed by the enum member's name, and it is always
        // added as a decoy state, so HasGoalState finds it.
        AddGoalState("NPC_produce" + resourceName.ToString(), true, true);
    }

    protected void AddGoalProduction(ResourceName resource, int production, int variableProduction = 0)
    {
        goalProduction.Add(new ResourceVector2IntTuple(resource, production, variableProduction));
    }

    /// <summary>
    /// Returns -1 for a missing or non-production zone, for a full stock, or for a target ratio of
    /// 0. Otherwise it moves basePriority up or down by at most priorityRange, depending on the
    /// produced ratio relative to the target ratio.
    /// </summary>
    protected float CalculateResourceProductionPriority(ResourceName resource, long basePriority, long priorityRange, int executionCounter = 0)
    {
        if(zone == null)
        {
            Logger.LogAllError("Resource Production Priority on a non zone goal!");
            return -1f;
        }

        ZoneBehaviors.IResourceProductionZone zoneBehaviour = zone.GetZoneBehaviour() as ZoneBehaviors.IResourceProductionZone;

        if (zoneBehaviour == null)
        {
            Logger.LogAllError("Resource Production Priority on a non resource production Zone!");
            return -1f;
        }

        float producedRatio = zoneBehaviour.GetAmountToTotalRatio(resource, executionCounter);
        float targetRatio = zoneBehaviour.GetTargetRatio(resource);

        // A positive stocking limit blocks production once the owning organization already holds
        // that much free stock. The goal's organization is used, or the zone owner if there is
        // none. For example, with a limit of 20 and 25 free, it returns -1.
        float limit = zoneBehaviour.GetProductionTracker().GetStockingAmountLimit(resource);
        if (limit > 0)
        {
            ActiveOrganization organization = GetOrganization();
            if (organization == null && GetZone() != null)
            {
                organization = GetZone().GetZoneOwner();
            }
            if (organization != null)
            {
                int free = organization.GetInventory().GetFreeResourceAmount(resource);
                if (free >= limit)
                {
                    return -1;
                }
            }
        }

        // A target ratio of 0 means nothing should be produced. The check also keeps the division
        // below from using a zero divisor.
        if (targetRatio == 0f)
        {
            return -1;
        }

        // Example with base 15, range 10 and target 0.5: a produced ratio of 0 gives 25, and 0.25
        // gives 15 + 10 * 0.5 = 20. On the other side, 0.75 gives 15 - 10 * (0.25 / 0.5) = 10, and
        // 1 gives 5. For ratios from 0 to 1 the result therefore spans base - range to base +
        // range.
        if (producedRatio < targetRatio)
        {
            float additionalPriority = priorityRange * (1 - producedRatio / targetRatio);
            return basePriority + additionalPriority;
        }
        else if (producedRatio == targetRatio)
        {
            return basePriority;
        }
        else
        {
            float reducedPriority = priorityRange * ((producedRatio - targetRatio) / (1 - targetRatio));
            return basePriority - reducedPriority;
        }
    }

    /// <summary>
    /// Execution and reservation hooks do nothing by default. CanReserve allows every agent unless
    /// a subclass overrides it.
    /// </summary>
    public virtual void BeginExecution()
    {
    }
    public virtual void EndExecution()
    {
    }

    public virtual bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }

    public virtual void Reserve(AIAgent aiAgent)
    {
    }

    public virtual void FreeReservation(AIAgent aiAgent)
    {
    }
}
