/*
 * Has an NPC fill an empty brewing station of one structure type with fillAmount of a resource.
 * Planning and target lookup keep only stations that are empty and for which
 * IsOrHasPlannedReservers returns false, nearest first. Execution checks that the station is empty
 * before and after the timed step and fills it only if the step was not interrupted. The state
 * effect differs between the first brewing step and the finishing step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACFillBrewingBarrel : AIActivity
{
    private ResourceName contentFillResource;
    private StructureName structureName;

    int fillAmount;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;


    public ACFillBrewingBarrel(
        AIAgent aiAgent,
        ActivitySFXData sfxData,
        List<EquipmentName> bonusEquipment,
        ResourceName contentFillResource,
        ProductionRecipe recipe,
        int fillAmount,
        StructureName structureName,
        int weight,
        bool isFirstBrewingStep,
        NPCProfessionName requiredProfession = NPCProfessionName.Undefined
        )
        : base(aiAgent, sfxData, bonusEquipment, contentFillResource.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.contentFillResource = contentFillResource;
        this.fillAmount = fillAmount;
        ProcessRecipe(recipe);

        // The resource name is appended, so each content resource gets its own fill and finish
        // state effects.
        if(isFirstBrewingStep)
        {
            AddStateEffect("NPC_fillBrewingBarrel" + contentFillResource.ToString(), true);
        }
        else
        {
            AddStateEffect("NPC_finishBrewing" + contentFillResource.ToString(), true);
        }
            

        this.weight = weight;
        this.requiredProfession = requiredProfession;
        // A profession is required only when one other than Undefined was passed.
        requiresProfession = requiredProfession != NPCProfessionName.Undefined;

        this.structureName = structureName;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        bool isCompatible = false;

        // The second operand uses Unity's object truth test, which fails for destroyed structures.
        if (targetable is Structure targetableStructure && targetableStructure)
        {
            if (targetableStructure.GetStructureAsset().structureName == structureName && targetableStructure.GetStructureBehavior() is StructureBehavior.BrewingStationBehavior)
            {
                isCompatible = true;
            }
        }

        return isCompatible;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // No known targets means no plan edge.
        if (activityTargets.Count == 0) return null;


        List<IAITargetable> usable = new();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            if (((Structure)activityTargets[i]).GetStructureBehavior() is StructureBehavior.BrewingStationBehavior behavior)
            {
                if(behavior.IsEmpty() && activityTargets[i].IsOrHasPlannedReservers(AIAgent) == false)
                {
                    usable.Add(activityTargets[i]);
                }
            }
        }

        if (usable.Count == 0)
        {
            return null;
        }

        List<IAITargetable> sortedByDistance = SortTargetsByDistance(usable, AIAgent.GetPosInGrid());

        // The nearest usable station becomes the edge target, and the edge carries the recipe's
        // consumption and production.
        GOAPPlanner.GOAPEdge edge = new GOAPPlanner.GOAPEdge(this, sortedByDistance[0], transaction.consumption,
        transaction.production, stateEffects, statePreconditions, node, weight, null, null, null, null, null);

        return edge;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0) return null;

        List<IAITargetable> usable = new();

        for (int i = 0; i < activityTargets.Count; i++)
        {
            if (((Structure)activityTargets[i]).GetStructureBehavior() is StructureBehavior.BrewingStationBehavior behavior)
            {
                if (behavior.IsEmpty() && activityTargets[i].IsOrHasPlannedReservers(AIAgent) == false)
                {
                    usable.Add(activityTargets[i]);
                }
            }
        }

        if (usable.Count == 0)
        {
            return null;
        }

        return SortTargetsByDistance(usable, AIAgent.posInGrid);
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;

        Structure structure = ((Structure)activityExecutionTarget);
        StructureBehavior.BrewingStationBehavior brewingStation = (StructureBehavior.BrewingStationBehavior)structure.GetStructureBehavior();

        // Rechecked because the station may have been filled between planning and execution.
        if (!brewingStation.IsEmpty())
        {
            executedSuccessfuly = false;
            yield break;
        }

        float shovellingTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(shovellingTime, false, null);


        // Rechecked after the timed step, since the station can change while the NPC works.
        if (!brewingStation.IsEmpty())
        {
            executedSuccessfuly = false;
            yield break;
        }

        if (!executionInterrupted)
        {
            // Filling happens only after both emptiness checks and only if the step was not
            // interrupted.
            brewingStation.Fill(contentFillResource, fillAmount);
            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        // Unlike the cooperative activities, this one reserves access points on its station.
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // The cost is the recipe transaction's consumption, whatever the target.
        return transaction.consumption;
    }
}
