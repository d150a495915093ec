/*
 * Plans and runs a tanner collecting a dry hide from a tanning log, mirroring the soaked-hide
 * collection from pits. Planning succeeds once any log reports a dry hide. TryGetValidTargets
 * offers only such logs, nearest first. After an uninterrupted wait, TakeHide is called on the
 * chosen log. The CollectDryHide recipe is processed on construction, and the Tanning profession
 * is required.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACTakeHideFromLog : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;


    public ACTakeHideFromLog(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
        : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // Loads the CollectDryHide recipe; its transaction is not referenced again in this class.
        ProcessRecipe(EconomyManager.instance.productionRecipesLibrary["CollectDryHide"]);
        this.weight = 2;
        this.requiredProfession = NPCProfessionName.Tanning;
        this.requiresProfession = true;
    }

    public override string GetActivityGerund()
    {
        // The label is the localized Collecting gerund followed by the localized DryHide name,
        // joined with a single space.
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Collecting) + " " + LocalizationManager.GetDisplayName(ResourceName.DryHide);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.TanningLog)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a resource-free edge as soon as one log reports HasHideDry. Which log is used is
    /// decided later by TryGetValidTargets. Returns null with no targets or no dry hide anywhere.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }
        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningLogBehavior;
            if (targetBehavior.HasHideDry() == true)
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for every target: collecting a dry hide declares no resource cost.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// Keeps logs with a dry hide, ordered by distance from the agent's grid position. Null, not an
    /// empty list, means no log qualifies.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> filledTanningLogs = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            var targetBehavior = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.TanningLogBehavior;
            if (targetBehavior.HasHideDry() == true)
            {
                filledTanningLogs.Add(activityTargets[i]);
            }
        }

        if (filledTanningLogs.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(filledTanningLogs, this.AIAgent.posInGrid, 0);
    }


    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        var tanningLog = ((Structure)activityExecutionTarget).GetStructureBehavior() as StructureBehavior.TanningLogBehavior;

        var executionTime = CalculateTargetTime(baseExecutionTime);
        // TakeHide runs only after the full wait. On interruption the hide stays on the log and
        // success is not set.
        yield return ExecuteForTime(executionTime, false, null, true);
        if (!executionInterrupted)
        {
            tanningLog.TakeHide();
            executedSuccessfuly = true;
        }
        yield break;
    }

    /// <summary>
    /// Returns true for every target, so the activity always counts as reserving the log's access
    /// points.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
