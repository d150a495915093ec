/*
 * Lets the ruler sit on a throne and the master of affairs join the ruler at the throne the ruler
 * occupies, lasting until the activity is interrupted. Planning picks the throne; target listing
 * reuses that choice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACHoldPublicHearing : AIActivity
{
    public ACHoldPublicHearing(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
    {
        AddStateEffect("NPC_holdPublicHearing", true, true);
        weight = 5;
    }

    /// <summary>
    /// Only a chair whose ChairBehavior reports a throne counts.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null)
        {
            StructureBehavior.ChairBehavior chairBehavior = structure.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            if (chairBehavior != null)
                return chairBehavior.IsThrone();
        }
        return false;
    }

    /// <summary>
    /// The ruler takes the nearest throne that IsOrHasPlannedReservers reports as false for this
    /// agent. The master of affairs takes the structure the ruler's agent occupies, but only if it
    /// is a throne. Any other person gets null.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ImportantPersonType activePersonType = (AIAgent.AIAgentType as ActiveNPC).baseNPC.GetImportantPersonType();
        if (activePersonType == ImportantPersonType.Ruler)
        {
            foreach (IAITargetable structure in SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid()))
            {
                if (structure.IsOrHasPlannedReservers(AIAgent) == false)
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, structure, null, null, null, null);
            }
        }
        else if (activePersonType == ImportantPersonType.MasterOfAffairs)
        {
            // The null-conditional chain yields null when there is no ruler or the ruler has no
            // active NPC.
            Structure rulerChair = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Ruler)?.activeNPC?.AIAgent.occupiedTargetable as Structure;
            if (rulerChair != null)
            {
                StructureBehavior.ChairBehavior chairBehavior = rulerChair.GetStructureBehavior() as StructureBehavior.ChairBehavior;
                if (chairBehavior != null && chairBehavior.IsThrone())
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, rulerChair, null, null, null, null);
            }
        }
        else
            return null;

        return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Returns the target chosen during planning.
        return GetValidTargetByPlannedTarget();
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Make the throne as targeted until the execution gets interrupted
        if (activityExecutionTarget is Structure)
            AIAgent.OccupyTargetable(activityExecutionTarget, true);

        // Waits one frame per pass; the hearing has no end time of its own.
        while (executionInterrupted == false)
        {
            yield return null;
        }

        // Success is reported once the interruption ends the wait.
        executedSuccessfuly = true;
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
