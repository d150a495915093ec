/*
 * Lets an NPC put on one item from its equipment priority list, using the connected resource from
 * its own or its organization's inventory. ShouldEquipEquipment decides whether a priority entry
 * beats what is already worn, and CanEquipEquipment whether enough untaxed stock exists; both are
 * static and are also used for animals. TryCalculateContext walks the priorities in list order and
 * emits an edge consuming one unit for the first entry that passes both checks. After the timed
 * wait, ExecuteActivitySteps creates an Equipment from the reserved resource and equips it on the
 * NPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACEquip : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public ACEquip(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_equip", true);

        weight = 4;
        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    /// <summary>
    /// Rejects every targetable; the target is the agent's own tile, supplied by
    /// TryGetValidTargets.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Sums free stock in both inventories; unless the goal may use all taxed resources, that
    /// resource's tax is subtracted first. Example: family 2 and NPC 0 with tax 2 leaves 0 and
    /// fails, while tax 1 leaves 1 and passes.
    /// </summary>
    public static bool CanEquipEquipment(AIAgent AIAgent, EquipmentName equipmentName, IInventoryView familyInventory, IInventoryView npcInventory, AIGoal goal)
    {
        ResourceName equipmentRes = EconomyManager.instance.GetConnectedResource(equipmentName);
        int totalRes = familyInventory.GetFreeResourceAmount(equipmentRes)
            + npcInventory.GetFreeResourceAmount(equipmentRes);

        Dictionary<ResourceName, int> taxedResources;
        if (AIActivity.AllowedToUseAllTaxedResources(goal, AIAgent, out taxedResources))
        {
            if (totalRes > 0)
            {
                return true;
            }
        }
        else
        {
            // A resource missing from the tax dictionary leaves tax at 0, so the full total
            // counts.
            taxedResources.TryGetValue(equipmentRes, out int tax);
            totalRes -= tax;
            if (totalRes > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Passes only for a priority of zero or more whose item may be worn now: seasonal items need
    /// the current season flag to overlap their equipSeasons bitwise, unless the entry ignores
    /// seasons. If the item's slot has no entry in the equipments dictionary, the result is false;
    /// a slot present with a null value counts as empty.
    /// </summary>
    public static bool ShouldEquipEquipment(Dictionary<EquipmentSlot, Equipment> equipments, ActiveNPC.EquipmentPriority priority, Dictionary<EquipmentName, int> equipmentPriorityLookup)
    {
        var def = EconomyManager.instance.GetEquipmentDefinition(priority.equipmentName);
        // Do not wear summer clothes in winter
        if ((priority.ignoreSeasonalEquipRequirement || !def.equipOnlyInSeasons || (GameManager.instance.GetCurrentSeasonName() & def.equipSeasons) != 0) && priority.priority >= 0)
        {
            // Check if we have enough higher prio or not-damaged equipment
            var slot = EconomyManager.instance.GetEquipmentSlot(priority.equipmentName);
            if (equipments.TryGetValue(slot, out var equip))
            {
                if (slot == EquipmentSlot.LeftHand || slot == EquipmentSlot.RightHand)
                {
                    EquipmentSlot oppositeSlot = slot == EquipmentSlot.LeftHand ? EquipmentSlot.RightHand : EquipmentSlot.LeftHand;
                    // The item's own hand is replaceable when empty, when its durability
                    // percentage is below 0.1, when its item has no priority entry, or when its
                    // priority is lower than the new one.
                    bool canEquipInMainHand = equip == null
                        || equip.GetDurabilityPercentage() < 0.1f
                        || !equipmentPriorityLookup.TryGetValue(equip.GetEquipmentName(), out var mainHandPriority)
                        || mainHandPriority < priority.priority;

                    // The opposite hand is judged the same way, and a hand missing from the
                    // dictionary counts as free.
                    bool canEquipInOtherHand = !equipments.TryGetValue(oppositeSlot, out var otherHandEquip)
                        || otherHandEquip == null
                        || otherHandEquip.GetDurabilityPercentage() < 0.1f
                        || !equipmentPriorityLookup.TryGetValue(otherHandEquip.GetEquipmentName(), out var otheHandPriority)
                        || otheHandPriority < priority.priority;

                    // When the opposite hand is not replaceable its item is non-null, so
                    // IsTwoHanded is safe to call. Example: priority 5, empty main hand, opposite
                    // hand holding a two-handed item of priority 8 at full durability gives false.
                    if (canEquipInMainHand && (canEquipInOtherHand || (!otherHandEquip.IsTwoHanded() && !def.isTwoHanded)))
                    {
                        return true;
                    }
                }
                else
                {
                    // Non-hand slots: an empty or nearly broken item is always replaced.
                    if (equip == null || equip.GetDurabilityPercentage() < 0.1f)
                    {
                        return true;
                    }

                    // A worn item with no priority entry, or with a lower priority than the
                    // candidate, is replaced.
                    if (!equipmentPriorityLookup.TryGetValue(equip.GetEquipmentName(), out var existingItemPriority) || existingItemPriority < priority.priority)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // The direct cast assumes the agent is an ActiveNPC.
        ActiveNPC npc = ((ActiveNPC)AIAgent.AIAgentType);
        var equipments = npc.equipments;
        var priorities = npc.equipmentPriorities;
        var equipmentPriorityLookup = npc.equipmentPrioritiesLookup;

        var organization = npc.GetActiveOrganization();
        IInventoryView npcInventory = npc.GetInventory();
        var familyInventory = organization.GetOrganizationInanimateCollection().GetInventory();
        
        // Priorities are tried in list order and the first passing entry returns, so each edge
        // equips exactly one item.
        foreach (var priority in priorities)
        {
            if (ShouldEquipEquipment(equipments, priority, equipmentPriorityLookup)
                && CanEquipEquipment(AIAgent, priority.equipmentName, familyInventory, npcInventory, node.GetGoal()))
            {
                ResourceName equipmentRes = EconomyManager.instance.GetConnectedResource(priority.equipmentName);
                return new GOAPPlanner.GOAPEdge(
                    activity: this,
                    consumptionTarget: AIAgent,
                    consumption: new List<ResourceCostTuple>() { new ResourceCostTuple(equipmentRes, 1) },
                    production: null,
                    effects: stateEffects,
                    preconditions: statePreconditions,
                    parentNode: node,
                    weight: weight);
            }
        }

        return null;
    }
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        var targets = new List<IAITargetable>();
        // The target is the location on the map tile the agent already stands on, so no walking is
        // needed.
        targets.Add(WorldManager.instance.mapData[AIAgent.posInGrid.x, AIAgent.posInGrid.y].locationTargetable);
        return targets;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;

            // Clothes is used when nothing is reserved; with several reserved resources, the last
            // one enumerated wins.
            ResourceName equipResource = ResourceName.Clothes;
            foreach (var resourceTuple in AIAgent.GetReservedResources())
            {
                equipResource = resourceTuple.Key;
            }

            ActiveNPC npc = ((ActiveNPC)AIAgent.AIAgentType);
            Equipment equipment = EconomyManager.instance.CreateEquipment(equipResource);
            // The item is created fresh from the resource type, not taken from an existing
            // Equipment object.
            npc.EquipEquipment(equipment);
        }
        else
        {
            // An interrupted run resets the elapsed time instead of equipping anything.
            ResetTimePassed();
        }
    }
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> resourcesToTake = new List<ResourceCostTuple>();
        // Copies the current plan step's consumption; unlike the animal version, an empty result
        // is returned as an empty list, not null.
        foreach (var pair in AIAgent.CAPlanStep.consumption)
        {
            resourcesToTake.Add(new ResourceCostTuple(pair.Key, pair.Value));
        }
        return resourcesToTake;
    }
}
