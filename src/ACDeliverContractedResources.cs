using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drops an agent's reserved contract goods as a trash pile on the client organization's zone or
/// near its head.
/// </summary>
public abstract class ACDeliverContractedResources : AIActivity
{
    /// <summary>
    /// Delivery time ignores difficulty scaling.
    /// </summary>
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get { return ResourceFlowTargetType.Other; }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get { return ResourceFlowTargetType.Agent; }
    }

    public override ResourceConsumeOption ActivityResourceConsumeOption
    {
        get { return ResourceConsumeOption.Condition; }
    }

    public ACDeliverContractedResources(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, string nameSuffix) : base(aiAgent, sfxData, bonusEquipments, nameSuffix, Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_deliveredResources", true, true);
        weight = 4;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACDeliverContractedResources");
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Per contract resource, available = family free amount plus the NPC's free amount, minus the
    /// NPC's blocked amount when private money is used. Production is the smaller of available and
    /// the contracted amount. Consumption adds the NPC's blocked amount on top under private money.
    /// E.g. family 2, NPC free 5, blocked 1, contract 4 gives production 4 and consumption 5.
    /// Resources with nothing available are skipped.
    /// </summary>
    protected void GetFreeResourcesForContract(bool usesPrivateMoney, DeliveryContract contract, IInventoryView familyInventory, IInventoryView npcInventory, out List<ResourceCostTuple> consumption, out List<ResourceCostTuple> production)
    {

        consumption = new List<ResourceCostTuple>();
        production = new List<ResourceCostTuple>();
        foreach (var npcContractRes in contract.deliveryResources)
        {
            int familyAmount = familyInventory.GetFreeResourceAmount(npcContractRes.Key);
            int npcBlockedAmount = npcInventory.GetBlockedResourceAmount(npcContractRes.Key);
            int npcFreeAmount = npcInventory.GetFreeResourceAmount(npcContractRes.Key);
            if (usesPrivateMoney)
            {
                familyAmount += npcFreeAmount - npcBlockedAmount;
            }
            else
            {
                familyAmount += npcInventory.GetFreeResourceAmount(npcContractRes.Key);
            }

            if (familyAmount > 0)
            {
                int freeBudget = 0;
                if (usesPrivateMoney)
                {
                    freeBudget += npcInventory.GetBlockedResourceAmount(npcContractRes.Key);
                }
                consumption.Add(new ResourceCostTuple(npcContractRes.Key, freeBudget + Mathf.Min(familyAmount, npcContractRes.Value)));
                production.Add(new ResourceCostTuple(npcContractRes.Key, Mathf.Min(familyAmount, npcContractRes.Value)));
            }
        }
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep step = null;
        if (this.AIAgent.CAPlanStep.activity == this)
        {
            step = this.AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep lookingStep in this.AIAgent.CAPlan)
            {
                if (lookingStep.activity == this)
                {
                    step = lookingStep;
                    break;
                }
            }
        }
        if (step == null)
            return null;
        ActiveOrganization organization = step.activeOrganizationTarget;
        // An organization with no members has no one to deliver to.
        if (organization == null || organization.worldOrganization == null || organization.worldOrganization.GetMembers().Count == 0)
            return null;
        var zones = organization.GetOwnedZones(true);
        var currentPosInGrid = this.AIAgent.GetPosInGrid();
        var targets = new List<IAITargetable>();
        if (zones.Count > 0)
        {
            Zone closest = null;
            int closestDistance = Int32.MaxValue;
            foreach (var zone in zones)
            {
                int sqrDistance = (currentPosInGrid - zone.zonePivot).sqrMagnitude;
                // Skipped zones do not update the closest distance, so a nearer unowned zone never
                // blocks a farther owned one.
                if (sqrDistance < closestDistance)
                {
                    if (!zone.IsOwned())
                        continue;
                    closestDistance = sqrDistance;
                    closest = zone;
                }
            }
            if (closest != null)
            {
                int tries = 0;
                int success = 0;
                var zoneTiles = new List<Vector3Int>(closest.GetZoneTiles());
                // Samples up to 30 distinct random tiles, keeping at most 5 that are walkable and
                // clear of trash piles and structures.
                while (zoneTiles.Count > 0 && tries < 30 && success < 5)
                {
                    int random = UnityEngine.Random.Range(0, zoneTiles.Count);
                    var randomCell = zoneTiles[random];
                    zoneTiles.RemoveAt(random);

                    tries += 1;
                    if (WorldManager.instance.mapData[randomCell.x, randomCell.y].GetNPCFriction() != 0f
                    && WorldManager.instance.mapData[randomCell.x, randomCell.y].trashpile == null
                    && WorldManager.instance.mapData[randomCell.x, randomCell.y].structure == null)
                    {
                        targets.Add(WorldManager.instance.mapData[randomCell.x, randomCell.y].locationTargetable);
                        success += 1;
                    }
                }
            }
        }

        // Falls back to the first active member when there is no active head; the targets around
        // that NPC are added after the zone tiles.
        ActiveNPC targetNPC = organization.GetActiveHeadOfOrganization();
        if (targetNPC == null && organization.GetActiveMembers().Count > 0)
        {
            targetNPC = organization.GetActiveMembers()[0];
        }
        if (targetNPC != null)
        {
            Vector3Int p = currentPosInGrid;
            targets.AddRange(ACWalkToRandomPosition.GetValidTargetsAroundArea(targetNPC.GetPosInGrid(), this.AIAgent, ref p, new HashSet<Zone>(), true, true, true));
        }
        if (targets.Count == 0)
        {
            return null;
        }
        return targets;

    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = (ActiveNPC)this.AIAgent.AIAgentType;
        var outstandingContractResources = this.AIAgent.GetReservedResources();
        var pos = this.activityExecutionTarget.GetPosInGrid();
        // Nothing left to deliver, or the spot already holds a trash pile, counts as success so
        // the plan does not stall.
        if (outstandingContractResources.Count == 0 || WorldManager.instance.mapData[pos.x, pos.y].trashpile != null)
        {
            this.executedSuccessfuly = true;
            yield break;
        }

        float time = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(time, false);

        if (!IsExecutionInterrupted() && WorldManager.instance.mapData[pos.x, pos.y].trashpile == null)
        {

            Zone zone = WorldManager.instance.mapData[pos.x, pos.y].zone;
            // The tile must still be in an owned zone, since that zone's owner receives the
            // dropped goods.
            if (zone == null || !zone.IsOwned())
            {
                this.executedSuccessfuly = false;
                yield break;
            }
            List<ResourceCostTuple> production = new List<ResourceCostTuple>();
            foreach (var kvp in outstandingContractResources)
            {
                production.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
            }
            // Reserved goods are marked transacted before the drop, so they are not counted again
            // while the pile is created.
            this.AIAgent.MarkAsTransacted(outstandingContractResources);

            // The pile is dropped at the agent's own position rather than the target cell; it is
            // owned by the zone's tenure owner.
            var npcDrops = EconomyManager.instance.DropTrashpile(production, null, npc.GetPosInGrid(), zone.GetZoneTenure().GetOwner(), false, true);
            foreach (var drop in npcDrops)
            {
                drop.SetRotation(npc.GetRotation());
            }
            foreach (var kvp in outstandingContractResources)
            {
                // Reduces the current step's contract reservation by what was delivered; every
                // delivered key must already be in that reservation.
                this.AIAgent.CAPlanStep.deliveryContractReservation[kvp.Key] -= kvp.Value;
            }
            executedSuccessfuly = true;
        }
        else
        {
            executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }


}
