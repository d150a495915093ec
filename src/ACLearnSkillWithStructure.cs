/*
 * Learns a skill at a specific structure type, matched by structure name. Planning is skipped once
 * the NPC already has the skill; otherwise a target is chosen by inventory through
 * TryGetBestTargetByInventory using a copy of the consumption list.
 */
using System.Collections.Generic;
using UnityEngine;
using static Inventory;

public class ACLearnSkillWithStructure : ACLearnSkill
{
    private StructureName structureName;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACLearnSkillWithStructure(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, Skills.SkillName skillName, float baseExecutionTime, int weight, StructureName structureName, ActivityTransaction transaction, bool fakeConsumption = false, bool useBookVisual = false, NPCProfessionName requiredProfession = NPCProfessionName.Undefined)
        : base(agent, sfxData, bonusEquipment, skillName, baseExecutionTime, weight, transaction, fakeConsumption, useBookVisual, requiredProfession)
    {
        this.structureName = structureName;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        return structure != null && structure.GetStructureAsset().structureName == structureName;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (((ActiveNPC)AIAgent.AIAgentType).worldNPC.HasSkill(skillName))
        {
            return null;
        }

        // The copy is passed by ref to TryGetBestTargetByInventory, and whatever cost it leaves
        // there is what the edge carries.
        List<ResourceCostTuple> cost = DeepCopyConsumption();

        IAITargetable target = TryGetBestTargetByInventory(activityTargets, ref cost, node, true);
        if (target != null)
        {
            // Unlike the other activities here, this edge names a concrete target together with
            // its cost and the transaction's production.
            return new GOAPPlanner.GOAPEdge(this, target, cost, transaction.production, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }
}
