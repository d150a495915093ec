/*
 * Plans and runs an NPC step that puts a configured content resource into a mashing tub of one
 * configured structure type. The constructor registers its state effect and loads the recipe's
 * transaction. TryCalculateContext and TryGetValidTargets keep tubs that CanBeFilled and are not
 * flagged as reserved, ordered by distance. The edge targets the agent, with the nearest tub as an
 * extra argument. ExecuteActivitySteps re-checks the tub before and after a wait, and the result
 * of Fill decides success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using StructureBehavior;

public class ACFillMashingTub : AIActivity
{
    /// <summary>
    /// Structure name a target must have, in addition to a MashingTubBehavior.
    /// </summary>
    private StructureName structureName;
    /// <summary>
    /// Resource handed to MashingTubBehavior.Fill after a successful wait.
    /// </summary>
    private ResourceName filledContentResource;

    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get
        {
            return ResourceConsumeOption.Condition;
        }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Agent;
        }
    }

    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Agent;
        }
    }
    public ACFillMashingTub(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, StructureName structureName, ResourceName filledContentResource, ProductionRecipe recipe, int weight, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        // The state effect key uses the configured filledContentResource.
        AddStateEffect("NPC_fillMashingTub" + filledContentResource.ToString(), true, true);

        // The transaction loaded from this recipe supplies the edge's consumption and production
        // and the value of GetExecutionCost.
        ProcessRecipe(recipe);

        this.weight = weight;
        this.requiredProfession = requiredProfession;
        // requiresProfession is true whenever requiredProfession's underlying value is nonzero.
        requiresProfession = requiredProfession != 0;
        this.filledContentResource = filledContentResource;
        this.structureName = structureName;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool res = false;
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == structureName)
        {
            if (structure.GetStructureBehavior() is StructureBehavior.MashingTubBehavior)
            {
                res = true;
            }
        }
        return res;
    }
    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.MashingTubBehavior mashingTub = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
            // Unlike the brewing barrel, an empty tub qualifies; only CanBeFilled and the
            // reservation check apply.
            if (mashingTub.CanBeFilled() && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        var sortedTargets = SortTargetsByDistance(validTargets, AIAgent.GetPosInGrid());
        // The agent is the edge target and the nearest tub is passed last, so the resources flow
        // at the agent.
        return new GOAPPlanner.GOAPEdge(
            this,
            AIAgent,
            transaction.consumption,
            transaction.production,
            stateEffects,
            statePreconditions,
            node,
            weight,
            sortedTargets[0]);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = new List<IAITargetable>();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            StructureBehavior.MashingTubBehavior mashingTub = ((Structure)activityTargets[i]).GetStructureBehavior() as StructureBehavior.MashingTubBehavior;
            if (mashingTub.CanBeFilled() && !activityTargets[i].IsOrHasPlannedReservers(AIAgent))
            {
                validTargets.Add(activityTargets[i]);
            }
        }

        if (validTargets.Count == 0)
        {
            return null;
        }

        // Null rather than an empty list when no tub qualifies.
        return (SortTargetsByDistance(validTargets, AIAgent.posInGrid));

    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
        Structure structure = (Structure)activityExecutionTarget;
        StructureBehavior.MashingTubBehavior mashingTub = structure.GetStructureBehavior() as StructureBehavior.MashingTubBehavior;

        // Checked before the wait and again after it, because the tub can change in between.
        if (!mashingTub.CanBeFilled())
        {
            executedSuccessfuly = false;
            yield break;
        }

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time);

        if (!mashingTub.CanBeFilled())
        {
            executedSuccessfuly = false;
            yield break;
        }
        if (!executionInterrupted)
        {
            // Success is whatever Fill returns; if the step was interrupted, executedSuccessfuly
            // keeps its earlier value.
            executedSuccessfuly = mashingTub.Fill(filledContentResource);
        }

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        // Cost is the recipe consumption for any target.
        return transaction.consumption;
    }
}
