/*
 * Lets an NPC of a non-ruling organization bring its collected tax returns to the player as money.
 * TryCalculateContext caps the amount at the free money space in the player inventory and passes
 * the rest to WaveGoldCollectAmount. TryGetValidTargets finds storages in the ruling
 * organization's zones that still have room for money. ExecuteActivitySteps opens the storage,
 * waits, moves the reserved money and records it as received.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACCollectTaxReturns : CollectActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public ACCollectTaxReturns(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment)
       : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_taxReturnsCollected", true);

        weight = 4;
        requiresProfession = false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        // A ruling organization never collects tax returns from itself.
        if(organization.IsRulingOrganization())
            return null;

        int totalAmount = organization.GetCurrentTaxeReturnsToCollect();
        if(totalAmount <= 0)
            return null;

        int collectableAmount = PlayerManager.instance.playerInventory.GetInventory().GetFreeResourceAmount(ResourceName.Money);
        // With no free money space, the whole amount goes to WaveGoldCollectAmount and no edge is
        // built.
        if (collectableAmount == 0) 
        {
            organization.WaveGoldCollectAmount(totalAmount);
            return null;
        }

        // The edge covers only what fits: 120 due with space for 50 collects 50, and 70 goes to
        // WaveGoldCollectAmount.
        int amountToCollect = Mathf.Min(totalAmount, collectableAmount);

        List<ResourceCostTuple> resources = new List<ResourceCostTuple>
        {
            new ResourceCostTuple(ResourceName.Money, amountToCollect)
        };

        organization.WaveGoldCollectAmount(totalAmount - amountToCollect);
        // The same money list is used as both consumption and production, with the player
        // inventory as the edge's target.
        return new GOAPPlanner.GOAPEdge(this, PlayerManager.instance.playerInventory, resources, resources, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<Zone> zones = PlayerManager.instance.GetActiveRulingOrganization().GetOwnedZones();
        List<IAITargetable> availableTargets = new List<IAITargetable>();
        
        foreach(Zone zone in zones)
        {
            foreach(IAITargetable target in zone.storageCollection.GetTargets())
            {
                // Only storages that can still accept money are offered.
                if(target.GetInventory().GetFreeResourceAmount(ResourceName.Money) > 0)
                    availableTargets.Add(target);
            }
        }
        if(availableTargets.Count == 0)
            return null;

        return SortTargetsByDistance(availableTargets, AIAgent.GetPosInGrid());
    }


    protected override IEnumerator ExecuteActivitySteps()
    {
        // The storage is opened before the wait and closed after it, whether or not the wait was
        // interrupted.
        TryOpenStorage();

        float time = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(time, false);

        if(!IsExecutionInterrupted())
        {
            Dictionary<ResourceName, int> amounts = AIAgent.GetReservedResources();
            // The reserved resources are moved in one transaction, and success decides whether the
            // gold is marked as received.
            executedSuccessfuly = AIAgent.ProcessTransaction(amounts);
            if(executedSuccessfuly)
            {
                (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization().MarkGoldAsReceived(amounts[ResourceName.Money], AIAgent.GetPosInGrid());
            }
        }

        TryCloseStorage();
    }
}
