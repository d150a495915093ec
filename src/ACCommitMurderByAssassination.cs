/*
 * A murder variant for intelligence officers. The partner is MilitaryManager's assassination
 * target, and an edge is planned only if that target passes TestCooperativePriority and is
 * currently sleeping. Damage uses the Assassination type, and success notifies MilitaryManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACCommitMurderByAssassination : ACCommitMurder
{
    protected override AIAgentDamageType damageType => AIAgentDamageType.Assassination;

    public ACCommitMurderByAssassination(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_commitAssassination", true, true);
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC ownNPC = AIAgent.AIAgentType as ActiveNPC;

        // Only NPCs whose important person type is IntelligenceOfficer plan this.
        if(ownNPC.baseNPC.GetImportantPersonType() != ImportantPersonType.IntelligenceOfficer)
        {
            return null;
        }

        ActiveNPC cooperativePartner = MilitaryManager.instance.GetAssassinationTarget();

        if(cooperativePartner == null)
        {
            return null;
        }

        float partnerPriority;
        if (cooperativePartner.AIAgent.TestCooperativePriority(node.GetGoal(), this, out partnerPriority, AIAgent))
        {
            AIAgent cooperativeAIAgent = cooperativePartner.AIAgent;

            // The partner must be executing an ACNPCSleep activity at planning time.
            if(cooperativeAIAgent.IsExecutingActivity() && cooperativeAIAgent.CAPlanStep.activity as ACNPCSleep != null)
            {
                return new GOAPPlanner.GOAPEdge(
                    this, AIAgent, null, null, this.stateEffects, this.statePreconditions, node, weight, null, cooperativeAIAgent);
            }
        }
        return null;
    }

    protected override void OnMurderSuccessful()
    {
        MilitaryManager.instance.OnAssassinationPerformed();
    }
}
