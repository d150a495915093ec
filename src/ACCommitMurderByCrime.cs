/*
 * Murder as a criminal act. The initiator plans only while executing a Murder act, and picks a
 * random sleeping NPC whose relationship value equals -1 and who is neither a ruling member nor
 * clergy. On success it switches to fleeing, and the partner's organization records the act.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACCommitMurderByCrime : ACCommitMurder
{
    public ACCommitMurderByCrime(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_commitCooperativeCrime", true, true);
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC ownNPC = AIAgent.AIAgentType as ActiveNPC;

        CriminalActDefinition criminalActDefinition = ownNPC.GetCriminalAct();
        if(criminalActDefinition == null || ownNPC.GetCriminalActState() != ActiveNPC.CriminalActState.Executing || criminalActDefinition.criminalActName != CriminalActName.Murder)
        {
            return null;
        }

        List<ActiveNPC> exCrushes = new List<ActiveNPC>();

        foreach (KeyValuePair<BaseNPC, PersonalRelationship> pair in ownNPC.PersonalRelationships.GetDictionary())
        {
            BaseNPC npc = pair.Key;

            // Requires an active NPC and a relationship value within 0.0001 of -1: -0.99995
            // passes, -0.9 does not.
            if(npc == null || !npc.HasActiveNPC() || Mathf.Abs(pair.Value.GetRelationshipValue() - -1f) >= 0.0001f)
            {
                continue;
            }

            AIAgent npcAIAgent = npc.activeNPC.AIAgent;
            ActivityPlanStep npcPlanStep = npcAIAgent.CAPlanStep;

            // Ruling members and clergy are excluded, as is anyone not currently executing
            // ACNPCSleep.
            if (npc.worldNPC.IsRulingMember() || npc.IsClergy() || !npcAIAgent.IsExecutingActivity() || npcPlanStep.activity as ACNPCSleep == null)
            {
                continue;
            }

            exCrushes.Add(npc.activeNPC);
        }

        if(exCrushes.Count == 0)
        {
            return null;
        }

        // One candidate is picked uniformly, since the integer Random.Range excludes Count.
        ActiveNPC cooperativePartner = exCrushes[Random.Range(0, exCrushes.Count)];
        float partnerPriority;
        if (cooperativePartner.AIAgent.TestCooperativePriority(node.GetGoal(), this, out partnerPriority, AIAgent))
        {
            return new GOAPPlanner.GOAPEdge(
                this, AIAgent, null, null, this.stateEffects, this.statePreconditions, node, weight, null, cooperativePartner.AIAgent);
        }
        return null;
    }

    protected override void OnMurderSuccessful()
    {
        ActiveNPC ownNPC = AIAgent.AIAgentType as ActiveNPC;
        // The initiator is marked fleeing; then the partner's organization, if any, records the
        // criminal act.
        ownNPC.SetCriminalActStateFleeing();

        ActiveOrganization familiyOrganization = AIAgent.CAPlanStep.cooperativePartner.AIAgentType.GetActiveOrganization();

        if (familiyOrganization != null)
        {
            familiyOrganization.SetLastCriminalActAgainstFamily(ownNPC.GetCriminalAct(), ownNPC.baseNPC);
        }
    }
}
