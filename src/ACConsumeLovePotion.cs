/*
 * Lets an NPC with a partner drink a love potion, which adds the EssenceOfLife debuff.
 * TryCalculateContext offers the edge only when the agent lacks that debuff, has a partner, is not
 * pregnant, owns a double bed, is not angry with the partner and has a procreate need above the
 * sex threshold. Enough free potions must also exist between the agent and its organization once
 * tax is counted. Execution happens on the agent's own tile and, unless interrupted, adds the
 * debuff.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACConsumeLovePotion : AIActivity
{
    private ResourceName potionResource;
    protected Debuffs.AgentDebuffType agentDebuffType;
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    public ACConsumeLovePotion(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "")
    {
        potionResource = ResourceName.LovePotion;
        agentDebuffType = Debuffs.AgentDebuffType.EssenceOfLife;

        transaction = new ActivityTransaction( new List<ResourceCostTuple>() { new ResourceCostTuple(potionResource, 1) }, null);
        // The effect key is built from the potion's resource name, so it names this particular
        // potion.
        AddStateEffect("Agent_consumedPotion" + potionResource.ToString(), true, true);
        ProcessTransaction(transaction);
        weight = 4;
        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Consuming) + " " + LocalizationManager.GetDisplayName(potionResource);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // An agent already under the debuff gets no edge, so the potion is not drunk again while
        // it lasts.
        if(AIAgent.GetDebuffModule().HasDebuff(agentDebuffType))
        {
            return null;
        }

        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        if (activeNPC.GetPartner() == null 
            || activeNPC.isPregnant 
            || activeNPC.HasBed() == false 
            || (activeNPC.HasBed() && activeNPC.GetBed().IsDoubleBed() == false )
            ||
            (AIAgent.needs[Needs.AgentNeedName.Procreate].GetValue() <= (AIAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition() as Needs.ProcreateNeedNPCDefinition).procreationHaveSexThreshold.percentage ||
            AIAgent.GetDebuffModule().HasDebuff(Debuffs.AgentDebuffType.AngryWithPartner)))
        {
            return null;
        }

        ActiveOrganization thisOrganization = activeNPC.GetActiveOrganization();
        IInventoryView agentView = AIAgent.GetInventory();
        IInventoryView organizationView = thisOrganization.GetOrganizationInanimateCollection(true).GetInventory();

        Dictionary<ResourceName, int> tax;
        // When all taxed resources may be used, any free potion across agent and organization
        // suffices; otherwise the tax for the potion is held back first, e.g. 3 free with tax 2
        // leaves 1 and passes, while 2 with tax 2 fails.
        if (AllowedToUseAllTaxedResources(node.GetGoal(), AIAgent, out tax))
        {
            if (agentView.GetFreeResourceAmount(potionResource) + organizationView.GetFreeResourceAmount(potionResource) > 0)
            {
                return new GOAPPlanner.GOAPEdge(
                    this,
                    AIAgent,
                    transaction.consumption,
                    null,
                    stateEffects,
                    statePreconditions,
                    node,
                    weight,
                    null,
                    null,
                    null,
                    null,
                    null);
            }
        }
        else
        {
            int amount = agentView.GetFreeResourceAmount(potionResource) + organizationView.GetFreeResourceAmount(potionResource);
            // A potion absent from the tax map counts as zero tax.
            tax.TryGetValue(potionResource, out int taxAmount);
            if ((amount - taxAmount) > 0)
            {
                return new GOAPPlanner.GOAPEdge(
                    this,
                    AIAgent,
                    transaction.consumption,
                    null,
                    stateEffects,
                    statePreconditions,
                    node,
                    weight,
                    null,
                    null,
                    null,
                    null,
                    null);
            }
        }
        
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> targets = new List<IAITargetable>();
        // Drunk where the agent stands, so no walking is planned.
        targets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
        return targets;
    }

    /// <summary>
    /// No access points are reserved for this activity.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        npc.SetNPCVisualState(NPCVisualState.NoHeadGear);
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false, null, true);
        if (executionInterrupted == false)
        {
            Debuffs.Debuff<Debuffs.AgentDebuffType> debuff = Debuffs.DebuffManager.instance.CreateDebuff(agentDebuffType);
            AIAgent.GetDebuffModule().AddDebuff(debuff);

            executedSuccessfuly = true;
        }

        // Runs after both outcomes, as does the restore of the full visual state.
        ResetTimePassed();
        npc.SetNPCVisualState(NPCVisualState.Full);
    }
}
