/*
 * Takes agents off the map: each activity walks the agent to a departure point, marks it as
 * leaving and shuts its AI down. The shared base gives weight 1 and zero execution time, needs no
 * profession, reserves no access points and has no cost. The variants differ in where the
 * departure point is looked up: an organization's entry position, the assigned work group's
 * interact position, or for animals a herd, an organization or the animal's own cell. The plain
 * leave waits until the organization has no contracts left. The war leave can require a mount and
 * also removes it, and the delivery leave records when the NPC comes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static GOAPPlanner;
using ZoneBehaviors;

/// <summary>
/// Base for NPC leave activities that share fixed weight, zero duration, no access-point
/// reservation and no cost.
/// </summary>
public abstract class LeaveVillageActivity : AIActivity
{
    public LeaveVillageActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        this.weight = 1;
        this.requiresProfession = false;
        this.baseExecutionTime = 0F;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Leaving);
    }

    /// <summary>
    /// Rejects every targetable; targets come from each subclass's departure-point lookup.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}

public class ACLeaveVillage : LeaveVillageActivity
{
    public ACLeaveVillage(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        AddStateEffect("Agent_leaveVillage", true);
    }

    /// <summary>
    /// Assumes the agent is an ActiveNPC with an active organization.
    /// </summary>
    private bool HasContractsLeft()
    {
        return (this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().availableContracts.Count > 0;
    }
    
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        // The contract check runs at planning, at target lookup and at execution, so contracts
        // that appear between these steps stop the departure.
        if(HasContractsLeft())
            return null;

        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
    }

    public static List<IAITargetable> GetLeavingPositionTargets(ActiveOrganization activeOrganization)
    {
        // The departure point is looked up from the organization's entry position.
        return WorldManager.instance.GetMapDeparturePoint(activeOrganization.entryPosition);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if(HasContractsLeft())
            return null;

        return GetLeavingPositionTargets((this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        if(HasContractsLeft())
        {
            // Contracts that became available since planning make the run fail before the NPC is
            // removed.
            this.executedSuccessfuly = false;
            yield break;
        }

        // A frame passes before removal, and the NPC is marked as leaving before its AI is shut
        // down.
        yield return null;
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        npc.MarkIsLeavingMap();
        npc.AIAgent.Shutdown();
        this.executedSuccessfuly = true;
    }
}

public class ACLeaveVillageForWar : LeaveVillageActivity
{
    /// <summary>
    /// This precondition is added only for goals that need the NPC mounted.
    /// </summary>
    Tuple<string, bool> mountUpPrecondition = new Tuple<string, bool>("Agent_isMounted", true);

    public ACLeaveVillageForWar(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        AddStateEffect("Agent_leaveVillageForWar", true);
    }
    
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        // The copy keeps the shared statePreconditions unchanged; adding to it directly would
        // leave the mount precondition on every later edge.
        List<Tuple<string, bool>> preconditions = new(statePreconditions);

        if(node.GetGoal() is GLeaveMapForWarWithHorse)
        {
            preconditions.Add(mountUpPrecondition);
        }

        return new GOAPEdge(this, AIAgent, null, null, stateEffects, preconditions, node, this.weight);
    }

    private static List<IAITargetable> GetLeavingPositionTargets(WorkGroup workGroup)
    {
        return WorldManager.instance.GetMapDeparturePoint(workGroup.GetWorldInteractPosition());
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Departure is measured from the assigned work group's interact position, not from the
        // organization's entry.
        return GetLeavingPositionTargets((this.AIAgent.AIAgentType as ActiveNPC).GetAssignedWorkGroup());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return null;
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        npc.MarkIsLeavingMap();
        this.AIAgent.Shutdown();
        this.executedSuccessfuly = true;

        // After the rider is shut down, a mount is marked as leaving and shut down as well, so it
        // does not stay on the map.
        if(npc.IsMounting())
        {
            npc.worldNPC.GetMount().activeAnimal.MarkIsLeavingMap();
            npc.worldNPC.GetMount().activeAnimal.AIAgent.Shutdown();
        }
    }
}

/// <summary>
/// Leaves with no contract check and no extra precondition, from the organization's entry position.
/// </summary>
public class ACLeaveVillageByCoup : LeaveVillageActivity
{
    public ACLeaveVillageByCoup(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) 
        : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        AddStateEffect("Agent_leaveVillageByCoup", true);
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
    }

    public static List<IAITargetable> GetLeavingPositionTargets(ActiveOrganization activeOrganization)
    {
        return WorldManager.instance.GetMapDeparturePoint(activeOrganization.entryPosition);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        return GetLeavingPositionTargets((this.AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return null;
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        npc.MarkIsLeavingMap();
        npc.AIAgent.Shutdown();
        this.executedSuccessfuly = true;
    }
}

/// <summary>
/// Lets an animal leave the map on its own, without the NPC base class.
/// </summary>
public class ACAnimalLeaveMap : AIActivity
{
    int leaveRadius = 5;
    public ACAnimalLeaveMap(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, string.Empty, Debuffs.ActivityLaborCategory.None)
    {
        this.weight = 1;
        this.requiresProfession = false;
        this.baseExecutionTime = 0F;

        AddStateEffect("Agent_leaveVillage", true);
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Leaving);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveAnimal animal = this.AIAgent.AIAgentType as ActiveAnimal;

        Herd herd = animal.GetHerd();
        ActiveOrganization organization = animal.GetActiveOrganization();
        // The herd's position comes first, then the organization's entry position, then the
        // animal's own cell.
        if(herd != null)
        {
            return WorldManager.instance.GetMapDeparturePoint(herd.herdPosition);
        }
        else if(organization != null)
        {
            return WorldManager.instance.GetMapDeparturePoint(organization.entryPosition);
        }        
        else
        {
            return WorldManager.instance.GetMapDeparturePoint(animal.GetPosInGrid());
        }
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return null;
        ActiveAnimal animal = this.AIAgent.AIAgentType as ActiveAnimal;
        animal.MarkIsLeavingMap();
        this.AIAgent.Shutdown();
        this.executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}

public class ACLeaveVillagerForDelivery : LeaveVillageActivity
{
    public ACLeaveVillagerForDelivery(AIAgent aiAgent, ActivitySFXData sfxData, System.Collections.Generic.List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, string.Empty)
    {
        AddStateEffect("Agent_leaveVillageForDelivery", true);
        // The planner schedules this only after the delivery has been collected.
        AddStatePrecondition("DeliveryCollected", true);
    }

    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, this.weight);
    }

    private static List<IAITargetable> GetLeavingPositionTargets(WorkGroup workGroup)
    {
        return WorldManager.instance.GetMapDeparturePoint(workGroup.GetWorldInteractPosition());
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        return GetLeavingPositionTargets((this.AIAgent.AIAgentType as ActiveNPC).GetAssignedWorkGroup());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        yield return null;
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        npc.MarkIsLeavingMap();
        // Adds 2 * 24 * 60 * 60 = 172800 to the current world time to give the return timestamp.
        npc.worldNPC.SetDeliveryReturnTimestamp(GameManager.instance.GetWorldTime() + 2u * 24u * 60u * 60u);
        this.AIAgent.Shutdown();
        this.executedSuccessfuly = true;
    }
}
