/*
 * Lets an NPC rent a bed for the night at an inn bar. Planning checks that the organization and
 * agent can afford the inn bed price. It then picks the nearest available inn bar that has a
 * purchasable bed and belongs to another organization, reserving the price as money. At
 * validation, the bar held on this activity's plan step is rechecked, including whether it may
 * serve locals. Execution checks the bar before and after the transaction wait, takes the payment,
 * and reserves the nearest purchasable bed of the inn's tenant. The NPC gets a debuff when it paid
 * with private money.
 */
using System.Collections;
using System.Collections.Generic;
using Debuffs;
using UnityEngine;
using ZoneBehaviors;

public class ACPurchaseNight : AIActivity
{
    private bool onlyUsePrivateMoney;

    public override bool ActivityIsNotDifficultyScalable  => true;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public ACPurchaseNight(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, bool onlyUsePrivateMoney):
        base(aiAgent, sfxData, bonusEquipments, "Inn", ActivityLaborCategory.None)
    {
        weight = 6;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        AddStateEffect("NPC_purchasedBed", true);
        this.onlyUsePrivateMoney = onlyUsePrivateMoney;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Two gates apply before any bar is considered. The organization must be ruling or have money
    /// for the inn, and a non-ruling member must have enough non-reserved coins. For example, a bed
    /// price of 10 against 7 free coins fails.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization activeOrganization = activeNPC.GetActiveOrganization();
        if (!activeOrganization.IsRulingOrganization() && !activeOrganization.HasMoneyToSpendInInn())
        {
            return null;
        }
        int nonReservedGoldCoins = ACPurchaseResources.GetNonReservedGoldCoins(activeOrganization, AIAgent, node);
        bool isRulingMember = activeNPC.IsRulingMember();
        int innBedPrice = VisitorManager.instance.GetInnBedPrice();
        if (!isRulingMember && innBedPrice > nonReservedGoldCoins)
        {
            return null;
        }

        Vector3Int pos = AIAgent.GetPosInGrid();
        List<BarStorageStructureBehavior> orderedBars = new List<BarStorageStructureBehavior>(VisitorManager.instance.availableInnBars);
        // Sorts by integer squared distance to the agent, nearest first. A bar at offset (1,1,0)
        // scores 2 and one at (3,4,0) scores 25, so the first sorts ahead.
        orderedBars.Sort(((barA, barB) => (barA.GetStructure().GetPosInGrid() - pos).sqrMagnitude - (barB.GetStructure().GetPosInGrid() - pos).sqrMagnitude));
        foreach(BarStorageStructureBehavior bar in orderedBars)
        {
            // Only the first suitable bar is used. A private-money shortfall at that bar ends the
            // search with null instead of trying farther bars.
            if (FreeValidBedExistsFromBar(bar) && !IsOwnedByOwnOrganization(bar, activeOrganization))
            {
                List<ResourceCostTuple> reservations = new List<ResourceCostTuple>{ new ResourceCostTuple(ResourceName.Money, innBedPrice) };
                if (onlyUsePrivateMoney)
                {
                    if (AIAgent.inventory.GetBlockedResourceAmount(ResourceName.Money) < innBedPrice)
                    {
                        return null;
                    }
                }
                else
                {
                    // A ruling member without the private-money restriction reserves nothing, so
                    // its edge costs no money.
                    if (isRulingMember)
                    {
                        reservations = null;
                    }
                }
                // The same list is passed in both reservation slots, and the bar's structure
                // becomes the edge's target.
                return new GOAPPlanner.GOAPEdge(this, AIAgent, reservations, reservations, stateEffects, statePreconditions, node, weight, bar.GetStructure());
            }
        }

        return null;
    }

    /// <summary>
    /// A bar with no owning zone never counts as the organization's own.
    /// </summary>
    bool IsOwnedByOwnOrganization(BarStorageStructureBehavior bar, ActiveOrganization activeOrganization)
    {
        Zone zone = bar.GetStructure().GetOwningZone();
        return zone != null && zone.GetZoneOwner() == activeOrganization;
    }

    /// <summary>
    /// Used only at target validation, not during planning. For settlement-owned agents, a bar with
    /// no zone or with a non-inn behaviour is refused.
    /// </summary>
    bool IsAllowedToSellBedsToAgent(BarStorageStructureBehavior bar) //Only NPC settlers can purchase beds from Inns and only if the Inn is designated as able to serve locals (visitors can purchase freely)
    {
        if (((ActiveNPC)AIAgent.AIAgentType).GetWorldOrganization().GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            return true;
        }
        Zone zone = bar.GetStructure().GetOwningZone();
        if (zone != null)
        {
            if (zone.GetZoneBehaviour() is InnBehavior innBehavior)
            {
                if (innBehavior.canServeBedsToLocals)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A bed is looked for only when the bar's zone has a tenure and an inn behaviour. It then
    /// searches the beds the tenure owner holds in inns, and the first purchasable bed is enough.
    /// </summary>
    bool FreeValidBedExistsFromBar(BarStorageStructureBehavior bar)
    {
        Zone barZone = bar.GetStructure().GetOwningZone();
        if (barZone != null && barZone.GetZoneTenure() != null)
        {
            ActiveOrganization tenant = barZone.GetZoneTenure().GetOwner();
            List<StructureBehavior.BedBehavior> bedBehaviors = null;
            if (barZone.GetZoneBehaviour() is InnBehavior)
            {
                bedBehaviors = VisitorManager.instance.GetOwnedInnBeds(tenant);
            }
            if (bedBehaviors == null)
            {
                return false;
            }
            foreach(var b in bedBehaviors)
            {
                if (b.CanBePurchased())
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Ignores targetProduction. It uses the current plan step if that step belongs to this
    /// activity, otherwise the first step in the plan that does.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep activityPlanStep = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            activityPlanStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach(var planStep in AIAgent.CAPlan)
            {
                if (planStep.activity == this)
                {
                    activityPlanStep = planStep;
                    break;
                }
            }
        }
        if (activityPlanStep != null)
        {
            IAITargetable target = activityPlanStep.executionTarget;
            if (target != null && !target.Equals(null))
            {
                ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
                ActiveOrganization activeOrganization = npc.GetActiveOrganization();
                BarStorageStructureBehavior barStructure = ((Structure)target).GetStructureBehavior() as BarStorageStructureBehavior;

                if (IsAllowedToSellBedsToAgent(barStructure) && FreeValidBedExistsFromBar(barStructure) && !IsOwnedByOwnOrganization(barStructure, activeOrganization))
                {
                    List<IAITargetable> validTargets = new List<IAITargetable>();
                    validTargets.Add(target);
                    return validTargets;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The bed and ownership check runs before the wait so no time is spent on a bar that is
    /// already unusable. It runs again after the wait, in case a bed was taken or ownership changed
    /// meanwhile.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        BarStorageStructureBehavior bar = ((Structure)activityExecutionTarget).GetStructureBehavior() as BarStorageStructureBehavior;
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization organization = npc.GetActiveOrganization();
        if (!FreeValidBedExistsFromBar(bar) || IsOwnedByOwnOrganization(bar, organization))
        {
            executedSuccessfuly = false;
            yield break;
        }
        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime);
        if (!FreeValidBedExistsFromBar(bar) || IsOwnedByOwnOrganization(bar, organization))
        {
            executedSuccessfuly = false;
            yield break;
        }
        if (!executionInterrupted)
        {
            Dictionary<ResourceName, int> reservedResources = AIAgent.GetReservedResources();
            // Unlike the meal purchase, the transaction runs even when the reserved set is empty.
            executedSuccessfuly = AIAgent.ProcessTransaction(reservedResources);
            if (executedSuccessfuly)
            {
                Zone zone = bar.GetStructure().GetOwningZone();
                // The zone and its tenure are not null-checked here because the bed check just
                // passed, and that check requires both.
                ActiveOrganization tenant = zone.GetZoneTenure().GetOwner();
                List<StructureBehavior.BedBehavior> bedBehaviors;
                if (zone.GetZoneBehaviour() is InnBehavior)
                {
                    // Copies the tenant's bed list so sorting it by distance does not reorder the
                    // list held by VisitorManager.
                    bedBehaviors = new List<StructureBehavior.BedBehavior>(VisitorManager.instance.GetOwnedInnBeds(tenant));
                }
                else
                {
                    executedSuccessfuly = false;
                    yield break;
                }

                Vector3Int pos = AIAgent.GetPosInGrid();
                // Same squared-distance ordering as the bar search, so the nearest purchasable bed
                // is reserved for this NPC.
                bedBehaviors.Sort(((bedA, bedB) => (bedA.GetStructure().GetPosInGrid() - pos).sqrMagnitude - (bedB.GetStructure().GetPosInGrid() - pos).sqrMagnitude));
                foreach(StructureBehavior.BedBehavior bedBehavior in bedBehaviors)
                {
                    if (bedBehavior.CanBePurchased())
                    {
                        bedBehavior.ReserveAsInnBed((ActiveNPC)AIAgent.AIAgentType);
                        break;
                    }
                }
                // Unlike the meal purchase, there is no celebration-day exemption here.
                if (npc.UsesPrivateMoney())
                {
                    Debuff<AgentDebuffType> privateMoneyDebuff = DebuffManager.instance.CreateDebuff<AgentDebuffType>(AgentDebuffType.SpentPrivateMoneyOfNecessity);
                    if (npc.baseNPC.GetImportantPersonType() == ImportantPersonType.General)
                    {
                        privateMoneyDebuff.MarkAsMultipliedEffect();
                    }
                    AIAgent.GetDebuffModule().AddDebuff(privateMoneyDebuff);
                }
            }
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// The cost is the agent's remaining production; an empty result becomes null.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> consumptionCost = AIAgent.GetRemainingProduction();
        if(consumptionCost.Count == 0)
        {
            return null;
        }
        return consumptionCost;
    }
}
