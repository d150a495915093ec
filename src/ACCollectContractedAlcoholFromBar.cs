/*
 * Plans the purchase of one unit of a given alcohol from an inn bar, or from a public-celebration
 * bar on a celebration day. A bar qualifies only if its zone is not owned by the NPC's
 * organization and it has a unit not already planned or reserved. Bars are sorted by distance
 * within the configured maximum bar distance. When the NPC should attend the celebration, bars in
 * the celebration zone come first. The activity requires NPC_purchaseAlcohol to be true and sets
 * it to false.
 */
using System.Collections.Generic;
using UnityEngine;

public class ACCollectContractedAlcoholFromBar : ACCollectContractedResources
{
    private ResourceName alcoholResource;

    public ACCollectContractedAlcoholFromBar(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ResourceName alcoholResource) : base(aiAgent, sfxData, bonusEquipments, alcoholResource.ToString())
    {
        this.weight = 4;
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
        this.alcoholResource = alcoholResource;
        resourcesProduced.Add(alcoholResource);
        AddStateEffect("NPC_purchaseAlcohol", false, true);
        AddStatePrecondition("NPC_purchaseAlcohol", true);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Returns nothing when the parent edge is ACPurchaseAlcohol, so this activity is never
        // planned directly after that one.
        if (node.parentEdge != null && node.parentEdge.activity is ACPurchaseAlcohol)
        {
            return null;
        }
        var activeNPC = (this.AIAgent.AIAgentType as ActiveNPC);
        var availableBars = new List<BarStorageStructureBehavior>(VisitorManager.instance.availableInnBars);
        Zone zone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        List<Structure> celebrationStructures;
        // On a celebration day, the bars registered for the selected celebration zone are added to
        // the inn bars.
        if (PublicCelebrationManager.instance.IsPublicCelebrationDay() && zone != null && PublicCelebrationManager.instance.publicCelebrationBarsByZone.TryGetValue(zone, out celebrationStructures))
        {
            foreach (var celebrationStructure in celebrationStructures)
            {
                availableBars.Add(celebrationStructure.GetStructureBehavior() as BarStorageStructureBehavior);
            }
        }
        if (availableBars.Count == 0)
        {
            return null;
        }
        var ourPos = this.AIAgent.GetPosInGrid();
        var sortTargets = new List<IAITargetable>();
        var ourOrg = activeNPC.GetActiveOrganization();
        if(PublicCelebrationManager.instance.ShouldAttendPublicCelebration(activeNPC))
        {
            var sortTargetsOutside = new List<IAITargetable>();
            var selectedCelebrationZone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
            foreach (var bar in availableBars)
            {
                if(bar.GetStructure().GetOwningZone() == selectedCelebrationZone)
                {
                    sortTargets.Add(bar.GetStructure());
                }
                else
                {
                    sortTargetsOutside.Add(bar.GetStructure());
                }
            }
            sortTargets = SortTargetsByDistance(sortTargets, this.AIAgent.GetPosInGrid(), GameManager.instance.gameSettings.maxBarDistanceForPurchasingConsumables);
            sortTargetsOutside = SortTargetsByDistance(sortTargetsOutside, this.AIAgent.GetPosInGrid(), GameManager.instance.gameSettings.maxBarDistanceForPurchasingConsumables);
            // Each group is sorted on its own and the outside group is appended. A farther bar
            // inside the celebration zone therefore still precedes a nearer one outside it.
            sortTargets.AddRange(sortTargetsOutside);
        } 
        else
        {
            foreach (var bar in availableBars)
            {
                sortTargets.Add(bar.GetStructure());
            }
            sortTargets = SortTargetsByDistance(sortTargets, this.AIAgent.GetPosInGrid(), GameManager.instance.gameSettings.maxBarDistanceForPurchasingConsumables);
        }
        
        foreach (var target in sortTargets)
        {
            var structure = target as Structure;
            var targetBar = structure.GetStructureBehavior() as BarStorageStructureBehavior;
            // The target bar must be outside the organization's own zones and still have at least
            // one unit of this alcohol that is neither planned nor reserved.
            if (!IsOwnedByOwnOrganization(targetBar, ourOrg) && ContextPlanningUtils.GetFreeAmountByPlannedAndReserved(structure, this.alcoholResource) > 0)
            {
                var transaction = new List<ResourceCostTuple>() { new ResourceCostTuple(this.alcoholResource, 1) };
                // The weight is rerolled each time an edge is built, to 3 or 4 with even chance.
                // This replaces the 4 set in the constructor.
                this.weight = 3 + (MathUtils.RollChance(0.5f) ? 1 : 0);
                return new GOAPPlanner.GOAPEdge(this, targetBar.GetStructure(), transaction, transaction, stateEffects, statePreconditions, node, this.weight);
            }
        }
        return null;
    }

    private bool IsOwnedByOwnOrganization(BarStorageStructureBehavior bar, ActiveOrganization activeOrganization)
    {
        Zone zone = bar.GetStructure().GetOwningZone();
        // A bar with no owning zone never counts as owned.
        return zone != null && zone.GetZoneOwner() == activeOrganization;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
}
