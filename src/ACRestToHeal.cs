/*
 * Sends a sick NPC to a bed and keeps it there while it heals. Planning prefers a free hospital
 * bed unless the NPC should be tended at home, and it falls back to the NPC's own bed. Execution
 * re-checks that the bed is allowed and unshared, occupies it, and then stays frame by frame until
 * it is interrupted, healing there stops being allowed, or ShouldSwapBed finds a hospital bed to
 * move to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Activity for the NPC to rest to heal ailments
public class ACRestToHeal : AIActivity
{
    public ACRestToHeal(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("Agent_restToHeal", true);
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// The hospital search runs only when the NPC is not to be tended at home. If it finds no bed
    /// that passes the reservation and occupier checks, planning still falls through to the NPC's
    /// own bed.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;

        if (!activeNPC.ShouldRestToHealAndBeTendedAtHome())
        {
            Vector3Int currentPos = AIAgent.GetPosInGrid();
            List<IAITargetable> hospitalBeds = SortTargetsByDistance(new List<IAITargetable>(ClergyManager.instance.GetHospitalBeds()), currentPos, 0f);
            foreach (IAITargetable currentTarget in hospitalBeds)
            {
                if (!currentTarget.IsOrHasPlannedReservers(AIAgent) && !((currentTarget as Structure).GetStructureBehavior() as StructureBehavior.BedBehavior).HasOtherOccupier(activeNPC))
                {
                    return new GOAPPlanner.GOAPEdge(this, currentTarget, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
                }
            }

        }


        StructureBehavior.BedBehavior bed = activeNPC.GetBed();
        if (bed != null && !bed.GetStructure().IsOrHasPlannedReservers(AIAgent))
        {
            return new GOAPPlanner.GOAPEdge(this, bed.GetStructure(), null, null, stateEffects, statePreconditions, node, weight, null, null, null);
        }

        return null;
    }

    /// <summary>
    /// Re-validates the planned bed at execution time. The bed must still be allowed for healing
    /// and have no other occupier, and null is returned otherwise, as it is for a missing or null
    /// target.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep currentPlanActivity = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            currentPlanActivity = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep activityStep in AIAgent.CAPlan)
            {
                if (activityStep.activity == this)
                {
                    currentPlanActivity = activityStep;
                    break;
                }
            }
        }

        if (currentPlanActivity != null)
        {
            IAITargetable target = currentPlanActivity.executionTarget;
            if (target == null || target.Equals(null))
            {
                return null;
            }
            else
            {
                ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
                if (activeNPC.IsAllowedBedForHealing(target) && !((target as Structure).GetStructureBehavior() as StructureBehavior.BedBehavior).HasOtherOccupier(activeNPC))
                {
                    List<IAITargetable> targets = new List<IAITargetable>();
                    targets.Add(target);
                    return targets;
                }

            }
        }

        return null;

    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// A swap is due only when the current bed lies outside any zone owned by the active clergy
    /// family and at least one hospital bed passes this agent's reservation check. A bed already in
    /// a clergy zone never triggers a swap.
    /// </summary>
    private bool ShouldSwapBed(IAITargetable target)
    {
        Structure bedStructure = target as Structure;
        Zone owningZone = bedStructure.GetOwningZone();
        if (owningZone == null || owningZone.GetZoneOwner() != ClergyManager.instance.GetActiveClergyFamily())
        {
            foreach (Structure availableBed in ClergyManager.instance.GetHospitalBeds())
            {
                if (!availableBed.IsOrHasPlannedReservers(AIAgent))
                {
                    //a free hospital bed is available
                    return true;
                }
            }
        }
        return false;
    }

    //stay while healing here is allowed and no swap to a free hospital bed is due
    private bool ShouldStayInBed(ActiveNPC npc)
    {
        return npc.IsAllowedBedForHealing(activityExecutionTarget) && !ShouldSwapBed(activityExecutionTarget);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        //occupy the bed for as long as healing there is allowed
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        // Checked again because the bed may have been taken or disallowed since planning, and
        // failing here means the bed is never occupied.
        if (!npc.IsAllowedBedForHealing(activityExecutionTarget) || ((activityExecutionTarget as Structure).GetStructureBehavior() as StructureBehavior.BedBehavior).HasOtherOccupier(npc))
        {
            executedSuccessfuly = false;
            yield break;
        }

        AIAgent.OccupyTargetable(activityExecutionTarget, true);
        // Yielding null re-tests the conditions once per frame, and a hospital bed freeing up ends
        // the stay here.
        while (!executionInterrupted && ShouldStayInBed(npc))
        {
            yield return null;
        }

        // The step counts as a success whichever of the three conditions ended the stay.
        executedSuccessfuly = true;
    }
}
