/*
 * Trains a fighting skill at a training dummy. The skill follows the right-hand equipment and
 * falls back to fist fighting. Planning skips Generals who already have that skill and otherwise
 * targets the nearest dummy without reservers. Execution only faces the dummy and waits frame by
 * frame until interrupted, then marks success. It has no cost and reserves no access points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class ACTrainFightingSkill : AIActivity
{
    public ACTrainFightingSkill(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_trainFightingSkill", true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        // Only TrainingDummy structures are valid targets.
        if (structure != null && structure.GetStructureAsset().structureName == StructureName.TrainingDummy)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// An empty right hand or equipment with an Undefined skill both give FistFighting.
    /// </summary>
    Skills.SkillName GetTrainingSkillFromEquipment()
    {
        Equipment equipment = (this.AIAgent.AIAgentType as ActiveNPC).equipments[EquipmentSlot.RightHand];
        if (equipment == null)
        {
            return Skills.SkillName.FistFighting;
        }

        if(equipment.GetAssociatedSkill() != Skills.SkillName.Undefined)
        {    
            return equipment.GetAssociatedSkill();
        }
        return Skills.SkillName.FistFighting;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        // A General who already has the equipped skill gets no training edge.
        if (npc.baseNPC.GetImportantPersonType() == ImportantPersonType.General && npc.worldNPC.HasSkill(GetTrainingSkillFromEquipment()))
        {
            return null;
        }
        if (activityTargets.Count == 0)
        {
            return null;
        }
        // Dummies are tried nearest first, skipping any that IsOrHasPlannedReservers reports for
        // this agent.
        List<IAITargetable> orderedDummies = AIActivity.SortTargetsByDistance(activityTargets, this.AIAgent.GetPosInGrid());
        foreach (var dummy in orderedDummies)
        {
            if(dummy.IsOrHasPlannedReservers(this.AIAgent))
            {
                continue;
            }
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight, dummy);
        }
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = null;
        // Uses the current step when it runs this very instance; otherwise it uses the first plan
        // step that does.
        if(this.AIAgent.CAPlanStep.activity == this)
        {
            step = this.AIAgent.CAPlanStep;
        }
        else
        {
            foreach (var st in this.AIAgent.CAPlan)
            {
                if (st.activity != this)
                {
                    continue;
                }

                step = st;
                break;
            }
        }

        if (step != null)
        {
            IAITargetable target = step.executionTarget;
            // The Equals(null) check also rejects targets that report equality with null, as
            // destroyed Unity objects do.
            if(target != null && !target.Equals(null))
            {
                return new List<IAITargetable>() { target };
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        IAIAgentType agentType = this.AIAgent.AIAgentType;
        Vector3Int currentPos = this.AIAgent.GetPosInGrid();
        agentType.RotateToPositionIdle(currentPos, new List<Vector3Int>() { activityExecutionTarget.GetPosInGrid() });

        // The loop exits only on interruption, after which success is still set.
        while (!executionInterrupted)
        {
            yield return null;
        }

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
