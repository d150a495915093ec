/*
 * Plans and runs the collection of an NPC's demesne private payment from the ruling side's stored
 * gold into the NPC's own inventory. Planning caps the collection at the gold free in the player
 * inventory and passes the part it cannot cover to WaveDemesnePrivatePayment. Target selection
 * gathers storages in the ruling organization's zones that hold free money. Execution opens and
 * closes the storage where supported, moves the reserved resources, then blocks the collected
 * money in the NPC's inventory and marks it as received.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GameManager;

public class ACCollectDemesnePayment : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } } //it is an activity for the passer-bys

    public ACCollectDemesnePayment(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_collectPayment", true, true);
        weight = 5;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Always false, so validation admits no target; TryGetValidTargets gathers storages
        // directly instead.
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) //edge to take gold from zone to pute it nto the person's pocket
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization org = (npc).GetActiveOrganization();

        int paymentToCollect = npc.GetDemesnePrivatePaymentToCollect();

        // If there is nothing to collect, no edge is made.
        if (paymentToCollect <= 0)
        {
            return null;
        }

        int freeGoldInZone = PlayerManager.instance.playerInventory.GetInventory().GetFreeResourceAmount(ResourceName.Money);
        // With no free gold, the whole amount goes to WaveDemesnePrivatePayment and no edge is
        // made; this state change happens during planning.
        if (freeGoldInZone == 0)
        {
            npc.WaveDemesnePrivatePayment(paymentToCollect);
            return null;
        }

        // Example: 50 to collect and 30 free collects 30 and passes the other 20 to
        // WaveDemesnePrivatePayment.
        int goldToCollect = Mathf.Min(paymentToCollect, freeGoldInZone);

        List<ResourceCostTuple> resourcesToCollect = new List<ResourceCostTuple>();
        resourcesToCollect.Add(new ResourceCostTuple(ResourceName.Money, goldToCollect));

        npc.WaveDemesnePrivatePayment(paymentToCollect - goldToCollect);
        // The same money list serves as both production and consumption, with the player inventory
        // as the flow target.
        return new GOAPPlanner.GOAPEdge(this, PlayerManager.instance.playerInventory, resourcesToCollect, resourcesToCollect, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<Zone> rulingOrgZones = PlayerManager.instance.GetActiveRulingOrganization().GetOwnedZones();
        List<IAITargetable> choosableTargets = new List<IAITargetable>();
        foreach (Zone z in rulingOrgZones)
        {
            foreach (IAITargetable s in z.storageCollection.GetTargets())
            {
                // Candidates are storages with free money in the active ruling organization's
                // zones, sorted nearest first; returns null when there are none.
                if (s.GetInventory().GetFreeResourceAmount(ResourceName.Money) > 0)
                {
                    choosableTargets.Add(s);
                }
            }
        }

        if (choosableTargets.Count > 0)
        {
            return AIActivity.SortTargetsByDistance(choosableTargets, AIAgent.GetPosInGrid());
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        Structure s = activityExecutionTarget as Structure;
        StructureBehavior.StandardStorageBehavior stBehavior = null;
        // Non-storage targets and storages without an open state skip the open and close steps.
        if (s != null)
        {
            stBehavior = (s.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior);
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Open();
            }
        }

        float time = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time);

        if (!IsExecutionInterrupted())
        {
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Close();
            }

            // The reserved resources are what moves. On success, the money amount is blocked in
            // the NPC's inventory and recorded as received.
            Dictionary<ResourceName, int> d = AIAgent.GetReservedResources();
            executedSuccessfuly = AIAgent.ProcessTransaction(d);

            if (executedSuccessfuly)
            {
                (npc.GetInventory() as Inventory).BlockResources(ResourceName.Money, d[ResourceName.Money]);
                npc.MarkDemesnePrivatePaymentAsReceived(d[ResourceName.Money]);
            }
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> rct = AIAgent.GetRemainingProduction();
        List<ResourceCostTuple> newRct = new List<ResourceCostTuple>();

        // Caps each remaining production entry at the target's free amount and drops entries where
        // nothing is free. For example, 40 wanted and 25 free gives 25. Returns null when no entry
        // remains.
        foreach (ResourceCostTuple c in rct)
        {
            int freeAmount = target.GetInventory().GetFreeResourceAmount(c.first);
            if (freeAmount > 0)
            {
                newRct.Add(new ResourceCostTuple(c.first, Mathf.Min(freeAmount, c.second)));
            }
        }

        if (newRct.Count > 0)
        {
            return newRct;
        }

        return null;
    }
}
