/*
 * Defines a skill transfer in which an agent without skillName plans around a library writing
 * table and a librarian partner who has the skill. The initiator picks a table by inventory and
 * measures how much of the cost the table lacks. The clergy family's inventory must cover that
 * shortfall before a librarian is asked through TestCooperativePriority. The cooperator does not
 * search for a table; it reuses the execution target of the matching step in its partner's plan.
 */
using System.Collections.Generic;

public class ACTransferSkillOnStructure : ACTransferSkill
{
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption => AIActivity.ResourceConsumeOption.End;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public ACTransferSkillOnStructure(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, Skills.SkillName skillName, float baseExecutionTime, int weight, ActivityTransaction transaction, bool fakeConsumption = false, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(agent, sfxData, bonusEquipment, skillName, baseExecutionTime, weight, transaction, fakeConsumption, requiredProfession)
    {
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        if (((ActiveNPC)AIAgent.AIAgentType).worldNPC.HasSkill(skillName)) return null;
        ActiveOrganization activeClergyFamily = ClergyManager.instance.GetActiveClergyFamily();
        // This first check requires the clergy inventory to hold the whole consumption. The later
        // check covers only what the chosen table lacks.
        if (!activeClergyFamily.GetOrganizationInanimateCollection(true).GetInventory().HasFreeAmountOfResources(transaction.consumption))
        {
            return null;
        }
        List<Structure> libraryWritingTables = ClergyManager.instance.GetLibraryWritingTables();
        List<ResourceCostTuple> tupleCost = DeepCopyConsumption();
        // The cost copy is adjusted by reference during the search, and the shortfall below is
        // measured against that adjusted copy, not against transaction.consumption.
        IAITargetable target = this.TryGetBestTargetByInventory(new (libraryWritingTables), ref tupleCost, node, true);
        if (target == null) return null;
        List<ResourceCostTuple> resourcesToCollect = new List<ResourceCostTuple>();
        IInventoryView structureInventory = target.GetInventory();
        foreach (ResourceCostTuple resourceCostTuple in tupleCost)
        {
            int currentAmountOfResource = structureInventory.GetFreeResourceAmount(resourceCostTuple.first);
            // The shortfall per resource is the requested amount minus the table's free amount,
            // and only positive results are kept. For example, a cost of 5 with 2 free on the
            // table needs 3, while a table holding 7 adds nothing.
            int resourceToCollect = resourceCostTuple.second - currentAmountOfResource;
            if (resourceToCollect > 0)
                resourcesToCollect.Add(new ResourceCostTuple(resourceCostTuple.first, resourceToCollect));
        }
        if (!activeClergyFamily.GetOrganizationInanimateCollection(true).GetInventory()
            .HasFreeAmountOfResources(resourcesToCollect))
        {
            return null;
        }

        foreach (ActiveNPC clergyMember in activeClergyFamily.worldOrganization.GetWorkGroups()[WorkGroupName.Librarians][0].GetActiveMembers())
        {
            if (clergyMember.AIAgent.TestCooperativePriority(node.GetGoal(), this, out float _, AIAgent))
            {
                // The edge targets the chosen table, carries no cost or production, and names the
                // accepting librarian as partner.
                return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, weight, null, clergyMember.AIAgent, null, null, null);
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // Only an agent that already holds the skill can cooperate.
        if (!((ActiveNPC)AIAgent.AIAgentType).worldNPC.HasSkill(skillName)) return null;
        IAITargetable target = null;
        // The initiator might be planning for someone else to take away the paper!
        if (AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
            target = AIAgent.reservedByPartner.CAPlanStep.executionTarget;
        else
        {
            // If the partner's current step does not match, the first step in its plan with the
            // same full activity name supplies the target. With no match, no edge is built.
            foreach (ActivityPlanStep step in AIAgent.reservedByPartner.CAPlan)
            {
                if (step.activity.GetActivityFullName().Equals(GetActivityFullName()))
                {
                    target = step.executionTarget;
                    break;
                }
            }
        }

        if (target == null) return null;

        // The cooperator's edge carries the full consumption and production, unlike the
        // initiator's empty one.
        return new GOAPPlanner.GOAPEdge(this, target, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
    }
}
