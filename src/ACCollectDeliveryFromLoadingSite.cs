/*
 * Plans and runs the pickup of a finished delivery from a loading site into the agent's inventory.
 * Targets are limited to loading-site structures. Planning offers an edge with no resource lists
 * whenever any target holds a fulfilled delivery, and target selection keeps only unreserved
 * sites, nearest first. Execution waits the transaction time and moves the delivery's resources
 * into the agent; it then gives the delivery to the NPC, frees the site, and moves the delivery
 * from the organization's active list to its carried list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debuffs;

public class ACCollectDeliveryFromLoadingSite : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } } //all of the resources are going to the pocket

    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }

    public override PathfindingPattern PathfindingPattern { get { return PathfindingPattern.PassAllDoorsNPC; } } //traverses multiple structures, so this is necessary

    public ACCollectDeliveryFromLoadingSite(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", ActivityLaborCategory.None)
    {
        AddStateEffect("DeliveryCollected", true, true);
        weight = 1;
        requiresProfession = false;

        // Duration is the shared resource transaction base time.
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.CollectingThings);
    }

    protected override void OnPenalize(ActivityPlanStep activityPlanStep)
    {
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure s = targetable as Structure;
        // Only structures whose behavior is a loading site qualify; anything else, including
        // non-structures, is rejected.
        if (s != null && s.GetStructureBehavior() is StructureBehavior.LoadingSiteBehavior)
        {
            return true;
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Targets are loading-site structures as admitted by ValidateTargetable, and the edge
        // carries no production or consumption lists.
        foreach (IAITargetable target in activityTargets)
        {
            StructureBehavior.LoadingSiteBehavior ls = (target as Structure).GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior;
            if (ls.HasFullfilledDelivery())
            {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> choosableTargets = new List<IAITargetable>();

        foreach (IAITargetable target in activityTargets)
        {
            StructureBehavior.LoadingSiteBehavior ls = (target as Structure).GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior;
            if (ls.HasFullfilledDelivery() && !target.IsReserved())
            {
                choosableTargets.Add(target);
            }
        }

        choosableTargets = AIActivity.SortTargetsByDistance(choosableTargets, AIAgent.GetPosInGrid());

        // Returns null rather than an empty list when no site qualifies.
        if (choosableTargets.Count == 0)
        {
            return null;
        }

        return choosableTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        Structure s = activityExecutionTarget as Structure;
        StructureBehavior.LoadingSiteBehavior stBehavior = s.GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior;

        float time = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time);

        if (!IsExecutionInterrupted())
        {
            //the real execution happens here
            Dictionary<ResourceName, int> d = stBehavior.reservedByDelivery.deliveredResources;
            // The handover below happens only if the transaction succeeds; otherwise the delivery
            // and site are left as they were.
            executedSuccessfuly = AIAgent.ProcessTransaction(d);
            if (executedSuccessfuly)
            {
                ActiveNPC npc = (AIAgent.AIAgentType as ActiveNPC);
                // The delivery is read into a local before Free, and the organization updates use
                // that local.
                Delivery del = stBehavior.reservedByDelivery;
                npc.worldNPC.holdingDelivery = del;
                del.Pickup(npc.worldNPC);
                stBehavior.Free();

                npc.GetWorldOrganization().RemoveActiveDelivery(del);
                npc.GetWorldOrganization().carriedDeliveries.Add(del);
            }
        }
    }


    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        var costs = new List<ResourceCostTuple>();

        Structure s = target as Structure;
        StructureBehavior.LoadingSiteBehavior stBehavior = s.GetStructureBehavior() as StructureBehavior.LoadingSiteBehavior;

        foreach (var deliveredResource in stBehavior.reservedByDelivery.deliveredResources)
        {
            costs.Add(new ResourceCostTuple(deliveredResource.Key, deliveredResource.Value));
        }

        return costs;
    }
}
