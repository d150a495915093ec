/*
 * Plans and carries out a theft by an NPC whose criminal act is a theft in the executing state.
 * TryCalculateContext picks a victim organization among those the thief's organization regards
 * below the act's relationship threshold. It then picks a nearby storage of theirs holding enough
 * lootable wealth and hands it to CreateEdgeForMaxCarryWithoutCart, which builds the list of goods
 * to take as the edge's cost. TryGetValidTargets later reads that storage back from the agent's
 * plan step. ExecuteActivitySteps waits out the work time, processes the reserved resources as one
 * transaction, switches the NPC to fleeing and records the act against the robbed family.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class ACCommitTheft : ACCommitCrime
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get { return AIActivity.ResourceConsumeOption.Condition; } }
    /// <summary>
    /// Loot lands on the agent while consumption is drawn from a target other than the agent; the
    /// edge built below passes the same loot list in both resource slots.
    /// </summary>
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }

    public ACCommitTheft(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
    }

    /// <summary>
    /// Greedily picks the target's free, theft-lootable resources, best price per weight first,
    /// until the carry limit under the cart threshold or the configured maximum stolen wealth runs
    /// out. Returns null when nothing fits, so no theft edge is offered for this target.
    /// </summary>
    private GOAPPlanner.GOAPEdge CreateEdgeForMaxCarryWithoutCart(IAITargetable targetable, GOAPPlanner.GOAPNode node)
    {
        List<ResourceCostTuple> existingResources = (targetable.GetInventory() as Inventory).GetFreeExistingResourceContentAsList();
        // The comparator returns B minus A, which sorts in descending order: with prices per
        // weight 5 for A and 2 for B it returns -3, so A comes first.
        existingResources.Sort((ResourceCostTuple resourceA, ResourceCostTuple resourceB) => {
            return MarketManager.instance.GetPricePerWeight(resourceB.first) - MarketManager.instance.GetPricePerWeight(resourceA.first);
        });

        IInventoryView agentInventory = AIAgent.GetInventory();
        // Usable weight is capacity scaled by the cart threshold, minus one so the load stays
        // strictly under that threshold; e.g. capacity 100 and threshold 0.5 give 49.
        int weightLeft = (int)(AIAgent.GetInventory().GetCapacity() * GameManager.instance.gameSettings.inventoryCartThreshold) - 1;

        // Amounts already blocked in the agent's inventory use up carry weight, so they are
        // subtracted first; if this drives weightLeft to zero or below, every weighted resource
        // later gets an amount of zero or less and is skipped.
        foreach(KeyValuePair<ResourceName, Resource> kvp in agentInventory.GetExistingResourceContent())
        {
            int blockedAmount = kvp.Value.GetBlockedAmount();
            if (blockedAmount > 0)
            {
                weightLeft -= blockedAmount * EconomyManager.instance.GetResourceWeight(kvp.Key);
            }
        }

        // Wealth budget shared across all picked resources; each pick lowers it by units times
        // price.
        int wealthLeft = CriminalityManager.instance.criminalityData.maxStolenWealth;
        List<ResourceCostTuple> cost = new List<ResourceCostTuple>();
        foreach (ResourceCostTuple tuple in existingResources)
        {
            // Resources not marked as theft-lootable are never taken, even if they are the most
            // valuable.
            if (EconomyManager.instance.GetResourceIsTheftLootable(tuple.first) == false)
            {
                continue;
            }

            int tupleWeightPerUnit = EconomyManager.instance.GetResourceWeight(tuple.first);
            int tuplePrice = 0;
            // Market price is used when the resource trades on the market, otherwise its base
            // price, so wealth is counted the same way as the market values it where possible.
            if (EconomyManager.instance.GetResourceIsMarketTradeable(tuple.first))
            {
                tuplePrice = MarketManager.instance.GetMarketPrice(tuple.first);
            }
            else
            {
                tuplePrice = EconomyManager.instance.GetResourceBasePrice(tuple.first);
            }

            // stolen more than need minimum wealth stolen
            int resourceAmountToSteal = Mathf.Min(tuple.second, Mathf.CeilToInt(wealthLeft / (float)tuplePrice));

            // The wealth cap above rounds up, so the last pick can overshoot what is left; e.g. 25
            // wealth left at price 10 allows 3 units worth 30. Weightless resources skip the
            // weight cap and are limited only by stock and wealth.
            if (tupleWeightPerUnit != 0)
            {
                resourceAmountToSteal = Mathf.Min(weightLeft / tupleWeightPerUnit, resourceAmountToSteal);
            }
            // Only positive amounts are taken; zero or negative results from a spent weight or
            // wealth budget leave the resource out.
            if (resourceAmountToSteal > 0)
            {
                cost.Add(new ResourceCostTuple(tuple.first, resourceAmountToSteal));
                weightLeft -= tupleWeightPerUnit * resourceAmountToSteal;
                wealthLeft -= resourceAmountToSteal * tuplePrice;
                // Once the wealth budget is met or exceeded, no further resources are considered.
                if (wealthLeft <= 0)
                {
                    break;
                }
            }
        }

        // No lootable resource fit the budgets, so this target yields no edge.
        if (cost.Count == 0)
        {
            return null;
        }

        return new GOAPPlanner.GOAPEdge(
            this,
            targetable,
            cost,
            cost,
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

    /// <summary>
    /// Offers an edge only while the agent's criminal act is a theft being executed and the agent
    /// does not belong to the ruling organization.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeAgentType = AIAgent.AIAgentType as ActiveNPC;
        CriminalActDefinition criminalAct = activeAgentType.GetCriminalAct();
        if(criminalAct == null || activeAgentType.GetCriminalActState() != ActiveNPC.CriminalActState.Executing || criminalAct.criminalActName != CriminalActName.Theft)
        {
            return null;
        }

        ActiveOrganization thisOrganization = activeAgentType.GetActiveOrganization();
        ActiveOrganization demesneOrganization = PlayerManager.instance.GetActiveRulingOrganization();
        if (thisOrganization == demesneOrganization)
        {
            return null;
        }

        // Candidate victims have an active organization, a relationship value below the act's
        // threshold and are not clergy; ruling, artisan or noble ones and those judged
        // subjectively wealthy go to the wealthy list.
        float relationshipThreshold = criminalAct.relationshipThreshold;
        List<ActiveOrganization> wealthyOrganizations = new List<ActiveOrganization>();
        List<ActiveOrganization> otherOrganizations = new List<ActiveOrganization>();
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> kvp in thisOrganization.worldOrganization.organizationRelationships)
        {
            if (kvp.Key.HasActiveOrganization() && kvp.Value.GetRelationshipValue() < relationshipThreshold && kvp.Key.IsClergyOrganization() == false)
            {
                if (kvp.Key.IsRulingArtisanOrNoble() || kvp.Key.activeOrganization.IsSubjectivelyWealthy())
                {
                    wealthyOrganizations.Add(kvp.Key.activeOrganization);
                    continue;
                }
                otherOrganizations.Add(kvp.Key.activeOrganization);
            }
        }

        ActiveOrganization targetOrganization = null;
        // The ruling organization becomes the victim when relations with it are below the
        // threshold and either the configured chance roll succeeds or no other candidate exists;
        // the goto skips the random pick from the lists.
        if(thisOrganization.worldOrganization.organizationRelationships[demesneOrganization.worldOrganization].GetRelationshipValue() < relationshipThreshold)
        {
            if(MathUtils.RollChance(CriminalityManager.instance.criminalityData.demesneOrganizationCriminalActChance) || (wealthyOrganizations.Count == 0 && otherOrganizations.Count == 0) )
            {
                targetOrganization = demesneOrganization;
                goto SELECTTARGET;
            }
        }

        // Any wealthy candidate excludes the other list entirely; one organization is picked
        // uniformly from the chosen list.
        if (wealthyOrganizations.Count > 0)
        {
            targetOrganization = wealthyOrganizations[Random.Range(0, wealthyOrganizations.Count)];
        }
        else if (otherOrganizations.Count > 0)
        {
            targetOrganization = otherOrganizations[Random.Range(0, otherOrganizations.Count)];
        }

        SELECTTARGET:
        if(targetOrganization == null)
        {
            return null;
        }

        // Storages holding anything this organization buys, or any luxurious-tier good, are
        // favoured below.
        HashSet<ResourceName> storedGoods = thisOrganization.GetTotalBuyListSet();
        HashSet<ResourceName> richGoods = EconomyManager.instance.resourceFactory.GetSetOfLuxuryTier(LuxuryTier.Luxurious);

        List<IAITargetable> inanimateTargetables = targetOrganization.GetOrganizationInanimateCollection().GetTargets();

        int wealthThreshold = CriminalityManager.instance.criminalityData.theftStorageWealthThreshold;
        // The configured distance is squared once so it can be compared with sqrMagnitude without
        // square roots; e.g. 20 becomes 400.
        int maxDistanceSquared = CriminalityManager.instance.criminalityData.buildingTargetMaxDistance;
        maxDistanceSquared *= maxDistanceSquared;
        Vector3Int thisPosInGrid = AIAgent.GetPosInGrid();

        List<IAITargetable> normalTargets = new List<IAITargetable>();
        List<IAITargetable> preferredTargets = new List<IAITargetable>();
        foreach (IAITargetable inanimateTargetable in inanimateTargetables)
        {
            Inventory inventory = inanimateTargetable.GetInventory() as Inventory;
            int distanceSquared = (inanimateTargetable.GetPosInGrid() - thisPosInGrid).sqrMagnitude;
            // A storage qualifies only with free lootable wealth strictly above the threshold and
            // a squared distance strictly below the limit.
            if (inventory.GetFreeTheftLootableWealthValue() > wealthThreshold && distanceSquared < maxDistanceSquared)
            {
                HashSet<ResourceName> resources = new HashSet<ResourceName>(inventory.GetExistingResourceContent().Keys.ToArray());
                if (resources.Overlaps(richGoods) || resources.Overlaps(storedGoods))
                {
                    preferredTargets.Add(inanimateTargetable);
                }
                else
                {
                    normalTargets.Add(inanimateTargetable);
                }
            }
        }

        if(normalTargets.Count == 0 && preferredTargets.Count == 0)
        {
            return null;
        }

        // Each preferred target counts twice; e.g. 3 normal and 2 preferred give a total of 7 and
        // a 4 in 7 chance to rob a preferred one, after which one storage is picked uniformly from
        // that list.
        int totalTargets = normalTargets.Count + preferredTargets.Count * 2; // treat preferred target as having twice as much opting

        // With no preferred targets the chance is 0 and a normal target is used; with no normal
        // targets the chance is 1.
        if (MathUtils.RollChance((preferredTargets.Count * 2.0f ) /totalTargets))
        {
            return CreateEdgeForMaxCarryWithoutCart(preferredTargets[Random.Range(0, preferredTargets.Count)], node);
        }
        else
        {
            return CreateEdgeForMaxCarryWithoutCart(normalTargets[Random.Range(0, normalTargets.Count)], node);
        }

    }

    /// <summary>
    /// Recovers the target chosen at planning time: the current plan step if it belongs to this
    /// activity, otherwise the first step in the plan that does, returned as a one-item list.
    /// Equals(null) also rejects a destroyed Unity object whose reference is still non-null.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            planStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep step in AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    planStep = step;
                    break;
                }
            }
        }

        if (planStep != null)
        {
            IAITargetable executionTarget = planStep.executionTarget;
            if (executionTarget != null && executionTarget.Equals(null) == false)
            {
                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(executionTarget);
                return targets;
            }
        }

        // No matching step or no live target leaves the activity without a target.
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Nothing reserved means there is no loot to take, so the theft fails before any waiting.
        if (AIAgent.GetReservedResources().Count == 0)
        {
            executedSuccessfuly = false;
            yield break;
        }

        //Open storage if Standard Storage
        Structure structure = activityExecutionTarget as Structure;
        // Kept outside the branch so the storage opened here can be closed after the theft,
        // whether or not the transaction happened.
        StructureBehavior.StandardStorageBehavior stBehavior = null;

        if (structure != null)
        {
            stBehavior = structure.GetStructureBehavior() as StructureBehavior.StandardStorageBehavior;
            if (stBehavior != null && stBehavior.HasOpenState())
            {
                stBehavior.Open();
            }
        }

        float targetTime = CalculateTargetTime(baseExecutionTime);

        // The wait stops early when execution is interrupted, which skips the transaction below.
        yield return ExecuteForTime(targetTime, false, null, true);

        if (IsExecutionInterrupted() == false)
        {
            Dictionary<ResourceName, int> reservedResources = AIAgent.GetReservedResources();
            // The transaction over the reserved resources decides success; a failed transaction
            // leaves the NPC's criminal state unchanged.
            executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);

            if (executedSuccessfuly)
            {
                (AIAgent.AIAgentType as ActiveNPC).SetCriminalActStateFleeing();

                ActiveOrganization family = null;
                // The victim is the owner of the structure's zone or, for a trash pile, its owning
                // family; any other target leaves it null and nothing is recorded.
                if (structure != null)
                {
                    family = structure.GetOwningZone()?.GetZoneOwner();
                }
                else
                {
                    Trashpile trashpile = activityExecutionTarget as Trashpile;
                    if (trashpile != null)
                    {
                        family = trashpile.GetOwningFamily();
                    }
                }

                ActiveNPC anpc = AIAgent.AIAgentType as ActiveNPC;
                if (family != null)
                {
                    family.SetLastCriminalActAgainstFamily(anpc.GetCriminalAct(), anpc.baseNPC);
                }
            }
        }

        //Close Standard storage if it has
        if (stBehavior != null && stBehavior.HasOpenState())
        {
            stBehavior.Close();
        }
    }

    /// <summary>
    /// Ignores the target and copies the consumption of the agent's current plan step into a new
    /// list.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> cost = new List<ResourceCostTuple>();
        foreach (KeyValuePair<ResourceName, int> kvp in AIAgent.CAPlanStep.consumption)
        {
            cost.Add(new ResourceCostTuple(kvp.Key, kvp.Value));
        }

        return cost;
    }
}
