/*
 * Lets an NPC drink one unit of a given alcohol resource to restore part of its social need. The
 * constructor fixes a one-unit consumption transaction, and TryCalculateContext weights the edge
 * by the market price of the matching alcohol stack, so costlier drinks are weighted higher.
 * TryGetValidTargets offers valid chairs by distance, a few random public or inn tiles nearby and
 * the agent's own tile. ExecuteActivitySteps seats the agent, shows the drink on the table and
 * waits the drinking time. Unless interrupted, it then applies the social restore and marks the
 * NPC as having drunk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACConsumeAlcohol : AIActivity
{
    private ResourceName consumeResource;
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return AIActivity.ResourceConsumeOption.Condition; } }

    public ACConsumeAlcohol(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName consumeResource) 
        : base(aiAgent, sfxData, bonusEquipments, consumeResource.ToString())
    {
        this.consumeResource = consumeResource;
        AddStateEffect("NPC_isLonely", false, true);
        weight = 4;
        baseExecutionTime = 1200f;
        // Consumes exactly one unit of the chosen drink per execution; GetExecutionCost and the
        // edge reuse this list.
        transaction = new ActivityTransaction(new List<ResourceCostTuple>() { new ResourceCostTuple(consumeResource, 1) }, null);
        ProcessTransaction(transaction);
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Consuming) + " " + LocalizationManager.GetDisplayName(consumeResource);
    }

    /// <summary>
    /// Accepts only chairs not meant for prisons whose zone behaves as public or as an inn.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null)
        {
            StructureBehavior.ChairBehavior chairBehavior = structure.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            if (chairBehavior != null && chairBehavior.IsForPrison() == false)
            {
                ZoneBehavior zoneBehavior = structure.GetOwningZone().GetZoneBehaviour();
                bool isInn = zoneBehavior is ZoneBehaviors.InnBehavior;
                return zoneBehavior is ZoneBehaviors.PublicBehavior || isInn;
            }
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization organization = (AIAgent.AIAgentType as ActiveNPC).GetActiveOrganization();
        ResourceName stackname = EconomyManager.instance.GetAlcoholStackResource(consumeResource);
        // Price per stack size, rounded up, is scaled by 1000 and added to the base weight of 4;
        // e.g. price 25 and stack size 10 give 3 stacks and a weight of 3004.
        int stacks = Mathf.CeilToInt(MarketManager.instance.GetMarketPrice(stackname) / (float)VisitorManager.instance.GetAlcoholStackSize());
        return new GOAPPlanner.GOAPEdge(
            this,
            AIAgent,
            transaction.consumption,
            null,
            stateEffects,
            statePreconditions,
            node,
            weight + stacks * 1000,
            null,
            null,
            null,
            null,
            null);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> targets = new List<IAITargetable>();
        // Chairs within the configured maximum distance come first, ordered by distance.
        if (activityTargets.Count > 0)
        {
            targets.AddRange(SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid(), GameManager.instance.gameSettings.maxChairDistanceForConsumption));
        }

        Vector3Int center = AIAgent.GetPosInGrid();
        // Ten random offsets of -10 to 10 on each axis, since the integer upper bound is
        // exclusive; only in-bounds tiles in a public or inn zone are added, and duplicates are
        // possible.
        for (int i = 0; i < 10; i++)
        {
            Vector3Int close = center + new Vector3Int(Random.Range(-10, 11), Random.Range(-10, 11), 0);
            if (WorldManager.IsWithinMapBoundaries(close))
            {
                Zone zoneAtPos = WorldManager.instance.mapData[close.x, close.y].zone;
                if (zoneAtPos != null)
                {
                    if (zoneAtPos.GetZoneBehaviour() is ZoneBehaviors.PublicBehavior || zoneAtPos.GetZoneBehaviour() is ZoneBehaviors.InnBehavior)
                    {
                        targets.Add(WorldManager.instance.mapData[close.x, close.y].locationTargetable);
                    }
                }
            }
        }
        // The agent's own tile is appended last, so the list is never empty.
        targets.Add(WorldManager.instance.mapData[center.x, center.y].locationTargetable);

        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // An agent still occupying a bed leaves it before drinking.
        if (AIAgent.occupiedTargetable != null)
        {
            Structure occupiedStructure = AIAgent.occupiedTargetable as Structure;
            if (occupiedStructure != null && occupiedStructure.GetStructureBehavior() is StructureBehavior.BedBehavior)
            {
                AIAgent.LeaveTargetable();
            }
        }
        // Chairs and other objects are occupied; plain location tiles are not.
        if (activityExecutionTarget != null && activityExecutionTarget is LocationTargetable == false)
        {
            AIAgent.OccupyTargetable(activityExecutionTarget, true);
        }

        Structure structure = activityExecutionTarget as Structure;
        if (structure != null)
        {
            StructureBehavior.ChairBehavior chairBehavior = structure.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            // ADD VISUAL OBJECT TO CHAIR:
            chairBehavior?.TryPlaceResourceOnTable(AIAgent, consumeResource);
        }

        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        npc.SetNPCVisualState(NPCVisualState.NoHeadGear);
        targetTime = CalculateTargetTime(baseExecutionTime);
        // DRINK ALCOHOL FOR SECONDS
        yield return ExecuteForTime(targetTime, false, null, true);
        if (executionInterrupted == false)
        {
            // The social need drops by the alcohol restore percentage defined for NPC social
            // needs.
            AIAgent.DecreaseNeed(Needs.AgentNeedName.Social, (AIAgent.needs[Needs.AgentNeedName.Social].GetNeedDefinition() as Needs.SocialNeedNPCDefinition).socialNeedAlcoholRestore.percentage);
            executedSuccessfuly = true;
            npc.MarkDrankAlcohol();
        }

        // The drink is removed from the table and the visual state restored even after an
        // interruption.
        structure = activityExecutionTarget as Structure;
        if (structure != null)
        {
            StructureBehavior.ChairBehavior chairBehavior = structure.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            // REMOVE VISUAL OBJECT FROM CHAIR
            chairBehavior?.TryRemoveResourceOnTable(AIAgent);
        }
        npc.SetNPCVisualState(NPCVisualState.Full);
    }

    /// <summary>
    /// Every target reserves its access points.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return transaction.consumption;
    }
}
