/*
 * Defines a cooperative skill transfer in which an agent without skillName is paired with a
 * librarian who has it, at a library writing table. The initiator plans only if three conditions
 * hold: the active clergy family's inventory holds the consumption, some writing table passes the
 * reserver check, and a librarian accepts through TestCooperativePriority. The cooperator must
 * hold the skill and not be young, and it takes the nearest writing table that passes the same
 * check.
 */
using System.Collections.Generic;

public class ACTransferSkillOnNPC : ACTransferSkill
{
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption => AIActivity.ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;


    public ACTransferSkillOnNPC(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, Skills.SkillName skillName, float baseExecutionTime, int weight, ActivityTransaction transaction, bool fakeConsumption = false, NPCProfessionName requiredProfession = NPCProfessionName.Undefined) : base(agent, sfxData, bonusEquipment, skillName, baseExecutionTime, weight, transaction, fakeConsumption, requiredProfession)
    {
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        // An agent that already has the skill never initiates.
        if (((ActiveNPC)AIAgent.AIAgentType).worldNPC.HasSkill(skillName)) return null;
        ActiveOrganization activeClergyFamily = ClergyManager.instance.GetActiveClergyFamily();
        // The clergy family's inventory, not the agent's, must hold the full consumption in free
        // amounts.
        if (!activeClergyFamily.GetOrganizationInanimateCollection(true).GetInventory().HasFreeAmountOfResources(transaction.consumption))
        {
            return null;
        }
        List<Structure> libraryWritingTables = ClergyManager.instance.GetLibraryWritingTables();
        // The loop stops at the first table for which IsOrHasPlannedReservers(AIAgent) is false,
        // so one such table is enough. An empty table list leaves reserverFree false.
        bool reserverFree = false;
        foreach (Structure table in libraryWritingTables)
        {
            if (!table.IsOrHasPlannedReservers(AIAgent))
            {
                reserverFree = true;
                break;
            }
        }
        if (!reserverFree) return null;
        // Only the first Librarians work group is searched, and the first accepting member becomes
        // the partner. The indexers throw if that group is missing or empty. The initiator edge
        // targets the agent itself and carries no cost or production.
        foreach (ActiveNPC clergyMember in activeClergyFamily.worldOrganization.GetWorkGroups()[WorkGroupName.Librarians][0].GetActiveMembers())
        {
            if (clergyMember.AIAgent.TestCooperativePriority(node.GetGoal(), this, out float _, AIAgent))
            {
                return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, clergyMember.AIAgent, null, null, null);
            }
        }

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
        if (!activeNPC.worldNPC.HasSkill(skillName) || activeNPC.ageGroup == NPCAgeGroup.Young) return null;
        // The writing tables are sorted nearest first, so the loop returns the closest table that
        // passes the reserver check. That table is passed to the edge after weight, while the
        // agent remains the edge's main target.
        List<IAITargetable> orderedTargets = SortTargetsByDistance(new List<IAITargetable>(ClergyManager.instance.GetLibraryWritingTables()), AIAgent.GetPosInGrid());
        foreach (var target in orderedTargets)
        {
            if (!target.IsOrHasPlannedReservers(AIAgent))
            {
                return new (this, this.AIAgent, transaction.consumption, transaction.production, stateEffects, statePreconditions, node, weight, target, null, null, null, null);
            }
        }

        return null;
    }
}
