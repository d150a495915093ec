/*
 * NPC activity that covers an open, full brewing barrel of one given content so it can ferment.
 * Targets are structures of the configured structure type with a brewing station behavior;
 * planning and target listing both keep only barrels that hold the content, are open, are full and
 * have no conflicting reservation, ordered nearest first. Execution checks the barrel again before
 * and after the timed work and calls Cover only on an uninterrupted, still-valid run. Consumption
 * and production resource flows both target the agent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACHideBrewingBarrelToFerment : AIActivity
{
    /// <summary>
    /// Structure type a barrel must have to be a target.
    /// </summary>
    private StructureName structureName;
    /// <summary>
    /// Content the barrel must hold; it also names the activity in the base constructor.
    /// </summary>
    private ResourceName brewingBarrelContent;

    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }

    /// <summary>
    /// The state effect key joins "NPC_finishBrewing" with the final resource name, so each final
    /// resource gets its own planner effect. A profession is required only when one other than
    /// Undefined is passed.
    /// </summary>
    public ACHideBrewingBarrelToFerment(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, ResourceName brewingBarrelContent, ResourceName finalResource,
        float baseExecutionTime,
        StructureName structureName, 
        int weight, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(aiAgent, sfxData, bonusEquipment, brewingBarrelContent.ToString())
    {
        this.structureName = structureName;

        AddStateEffect("NPC_finishBrewing" + finalResource.ToString(), true, true);
        this.weight = weight;

        this.requiredProfession = requiredProfession;
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;

        this.baseExecutionTime = baseExecutionTime; // seconds

        this.brewingBarrelContent = brewingBarrelContent;
    }

    /// <summary>
    /// Both the structure type and a BrewingStationBehavior are required; a matching type with
    /// another behavior is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool valid = false;
        Structure str = targetable as Structure;

        if (str != null &&
            str.GetStructureAsset().structureName == structureName)
            if (str.GetStructureBehavior() is StructureBehavior.BrewingStationBehavior)
                valid = true;
        return valid;
    }

    /// <summary>
    /// Uses the same filter as TryGetValidTargets and puts the nearest valid barrel on the edge;
    /// returns null when no target passes.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            // The cast relies on ValidateTargetable admitting only structures with a brewing
            // station behavior.
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;

            if (brewingStation.IsFilledWithContent(brewingBarrelContent) && brewingStation.IsOpenBarrel() && brewingStation.IsFull())
                if (activityTargets[i].IsOrHasPlannedReservers(AIAgent) == false)
                    validTargets.Add(activityTargets[i]);
        }

        if (validTargets.Count == 0)
            return null;

        List<IAITargetable> sortedList = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, sortedList[0], null, null, null, null);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // No additional resource requirement
        return null;
    }

    /// <summary>
    /// Returns every valid barrel nearest first, or null when the list is empty or nothing passes
    /// the filter.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        List<IAITargetable> validTargets = new List<IAITargetable>();
        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.BrewingStationBehavior brewingStation = (activityTargets[i] as Structure).GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;

            if (brewingStation.IsFilledWithContent(brewingBarrelContent) && brewingStation.IsOpenBarrel() && brewingStation.IsFull())
                if (activityTargets[i].IsOrHasPlannedReservers(AIAgent) == false)
                    validTargets.Add(activityTargets[i]);
        }

        if (validTargets.Count == 0)
            return null;

        List<IAITargetable> sortedList = SortTargetsByDistance(validTargets, AIAgent.posInGrid);
        return sortedList;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC myNPC = (ActiveNPC)AIAgent.AIAgentType;
        Structure targetStructure = activityExecutionTarget as Structure;
        StructureBehavior.BrewingStationBehavior brewingSTation = targetStructure.GetStructureBehavior() as StructureBehavior.BrewingStationBehavior;

        // Failing here returns before any work time is spent.
        if (!brewingSTation.IsFilledWithContent(brewingBarrelContent) || !brewingSTation.IsOpenBarrel() || !brewingSTation.IsFull())
        {
            // If brewing barrel has been moved (or otherwise unavailable) while this agent was executing the move to target behavior.
            executedSuccessfuly = false;
            yield break;
        }

        // Work on the barrel
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false);

        // This check comes before the interruption check, so a barrel that changed fails the run
        // even if it was also interrupted.
        if (!brewingSTation.IsFilledWithContent(brewingBarrelContent) || !brewingSTation.IsOpenBarrel() || !brewingSTation.IsFull())
        {
            // If brewing barrel has been moved (or otherwise unavailable) while this agent was actively executing the activity.
            executedSuccessfuly = false;
            yield break;
        }

        // If finished, cover the barrel.
        if (!executionInterrupted)
        {
            brewingSTation.Cover();
            executedSuccessfuly = true;
        }
    }

    /// <summary>
    /// The barrel's access points are reserved while this activity uses it.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
