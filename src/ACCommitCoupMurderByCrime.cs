/*
 * A coup version of cooperative murder. The initiator plans only while executing a CoupMurder
 * criminal act and belonging to the Coup opposition group. It picks a random sleeping active ruler
 * as its partner, provided that partner's TestCooperativePriority passes. On success the initiator
 * switches to fleeing, and the partner's organization records the act.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACCommitCoupMurderByCrime : ACCommitMurder
{
    public ACCommitCoupMurderByCrime(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_commitCooperativeCrime", true, true);
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC ownNPC = AIAgent.AIAgentType as ActiveNPC;

        CriminalActDefinition criminalActDefinition = ownNPC.GetCriminalAct();
        if(criminalActDefinition == null || ownNPC.GetCriminalActState() != ActiveNPC.CriminalActState.Executing || criminalActDefinition.criminalActName != CriminalActName.CoupMurder)
        {
            return null;
        }

        if (OppositionManager.instance.GetBelongingOppositionGroupType(ownNPC) != OppositionGroupTypes.Coup)
        {
            return null;
        }

        List<ActiveNPC> cooperativePartners = new List<ActiveNPC>();

        // Candidates come from every Ruler work group of the world ruling organization.
        foreach (WorkGroup rulers in PlayerManager.instance.GetWorldRulingOrganization().GetWorkGroups()[WorkGroupName.Ruler])
        {
            foreach (ActiveNPC activeRuler in rulers.GetActiveMembers())
            {
                AIAgent npcAIAgent = activeRuler.AIAgent;
                ActivityPlanStep npcPlanStep = npcAIAgent.CAPlanStep;

                // Only rulers currently executing an ACNPCSleep activity qualify.
                if (!npcAIAgent.IsExecutingActivity() || npcPlanStep.activity as ACNPCSleep == null)
                {
                    continue;
                }

                cooperativePartners.Add(activeRuler);
            }
        }

        if(cooperativePartners.Count == 0)
        {
            return null;
        }

        // The integer Random.Range excludes its maximum, so any index from 0 to Count-1 can be
        // picked.
        ActiveNPC cooperativePartner = cooperativePartners[Random.Range(0, cooperativePartners.Count)];
        float partnerPriority;
        if (cooperativePartner.AIAgent.TestCooperativePriority(node.GetGoal(), this, out partnerPriority, AIAgent))
        {
            // The edge targets the agent itself, moves no resources, and names the chosen ruler as
            // cooperative partner.
            return new GOAPPlanner.GOAPEdge(
                this, AIAgent, null, null, this.stateEffects, this.statePreconditions, node, weight, null, cooperativePartner.AIAgent);
        }
        return null;
    }

    protected override void OnMurderSuccessful()
    {
        ActiveNPC ownNPC = AIAgent.AIAgentType as ActiveNPC;
        ownNPC.SetCriminalActStateFleeing();

        // The partner's organization; with none, nothing is recorded.
        ActiveOrganization familiyOrganization = AIAgent.CAPlanStep.cooperativePartner.AIAgentType.GetActiveOrganization();

        if (familiyOrganization != null)
        {
            familiyOrganization.SetLastCriminalActAgainstFamily(ownNPC.GetCriminalAct(), ownNPC.baseNPC);
        }
    }
}
