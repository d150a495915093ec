/*
 * Plans and runs a tanner's job of collecting a soaked hide from a tanning pit.
 * TryCalculateContext first checks whether any pit holds a soaked hide. TryGetValidTargets then
 * narrows the candidates to those pits, nearest first. ExecuteActivitySteps waits out the work
 * time at the chosen pit and then calls TakeHide on it. Only structures named TanningPit pass
 * ValidateTargetable, and the activity needs the Tanning profession.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGetSoakedHide : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;


    public ACGetSoakedHide(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // Loads the recipe registered under CollectSoakedHide. Its transaction is not handed to
        // the planning edge below, which carries no resources.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CollectSoakedHide"]);
        this.weight = 2;
        this.requiredProfession = NPCProfessionName.Tanning;
        this.requiresProfession = true;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(ResourceName.SoakedHide);
    }

    /// <summary>
    /// Accepts a targetable only if it is a Structure whose asset name is TanningPit. Anything
    /// else, including a null targetable, is rejected.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.TanningPit)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns an edge as soon as any one pit reports a soaked hide, with no consumption or
    /// production attached. The edge names no pit; the concrete pit is chosen later by
    /// TryGetValidTargets. Returns null when there are no targets or when no pit has a soaked hide.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningPitBehavior;
            if (targetBehavior.HasHideSoaked() == true)
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for every target: collecting a soaked hide declares no resource cost.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// Keeps only pits whose HasHideSoaked is true and orders them by distance from the agent's
    /// grid position. Null, not an empty list, signals that no target qualifies.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> filledTanningPits = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningPitBehavior;
            if (targetBehavior.HasHideSoaked() == true)
            {
                filledTanningPits.Add(activityTargets[i]);
            }
        }

        if (filledTanningPits.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(filledTanningPits, this.AIAgent.posInGrid, 0);
    }


    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        var tanningPit = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.TanningPitBehavior;

        var executionTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(executionTime, false, null, true);
        // The hide is taken only when the wait ran to the end. After an interrupted run, the pit
        // still holds its hide and executedSuccessfuly is not set to true.
        if (!executionInterrupted)
        {
            tanningPit.TakeHide();
            executedSuccessfuly = true;
        }
        yield break;
    }

    /// <summary>
    /// Reports true for any target, so this activity always counts as reserving access points on
    /// the pit it works at.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
