/*
 * Transfers the free contents of the store the NPC has been occupying, with production flowing to
 * the agent. Planning needs the NPC_occupyStore state and produces NPC_emptiedOccupiedStore.
 * TryGetValidTargets limits the target to the store currently occupied, and GetExecutionCost
 * reserves every free resource in it. ExecuteActivitySteps then leaves the store, waits the
 * transaction time and processes the reserved resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ACEmptyAfterOccupyStore : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Other;
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    public ACEmptyAfterOccupyStore(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment, "", Debuffs.ActivityLaborCategory.None)
    {
        this.AddStateEffect("NPC_emptiedOccupiedStore", true, true);
        AddStatePrecondition("NPC_occupyStore", true);

        weight = 4;
        requiresProfession = false;

        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.EmptyingStore);
    }

    /// <summary>
    /// Accepts only Storefront structures whose owning zone exists and is not a marketplace.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        var targetStructure = targetable as Structure;
        if (targetStructure != null)
        {
            if (targetStructure.GetStructureAsset().structureName == StructureName.Storefront)
            {
                var zone = targetStructure.GetOwningZone();
                if (zone != null && !(zone.GetZoneBehaviour() is ZoneBehaviors.MarketplaceBehavior) && !(zone.GetZoneBehaviour() is ZoneBehaviors.MarketplaceBehavior))
                    return true;
            }
        }

        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        ActiveOrganization activeOrganization = npc.GetActiveOrganization();

        // An edge with no resources is offered if there is any activity target, any market store
        // or a caravan store. The actual contents are priced later in GetExecutionCost.
        if (activityTargets.Count != 0 || MarketManager.instance.marketStores.Count != 0 || activeOrganization.GetCaravanStore() != null)
        {
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        var occupiedTargetable = AIAgent.occupiedTargetable;
        // The Equals(null) test also catches an object that reports itself as null, as a destroyed
        // Unity object does.
        if (occupiedTargetable != null && !occupiedTargetable.Equals(null))
        {
            var occupiedStructure = occupiedTargetable as Structure;
            if (occupiedStructure != null && occupiedStructure.GetStructureBehavior() is StructureBehavior.StoreBehavior)
            {
                List<IAITargetable> result = new List<IAITargetable>();
                result.Add(occupiedTargetable);
                return result;
            }
        }

        // Returns null when the agent occupies nothing, or something other than a store.
        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The store is left before the wait, so the agent no longer occupies it during the
        // transfer.
        AIAgent.LeaveTargetable();

        var resourcesToTransfer = AIAgent.GetReservedResources();

        if (resourcesToTransfer.Count != 0)
        {
            float executionTimeExtra = CalculateTargetTime(baseExecutionTime);

            yield return ExecuteForTime(executionTimeExtra);

            if (!executionInterrupted)
            {
                executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToTransfer);
            }
        }
        else
        {
            // An empty reservation counts as success without any wait.
            executedSuccessfuly = true;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => true;

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        if (target == null || target.Equals(null))
        {
            return new List<ResourceCostTuple>();
        }

        // A store opened as private is not emptied during village opening hours. This cast expects
        // the target to be a structure with StoreBehavior.
        if (((target as Structure).GetStructureBehavior() as StructureBehavior.StoreBehavior).HasBeenOpenedAsPrivate() && MarketManager.instance.IsValidVillageOpeningHours())
        {
            return null;
        }

        var targetInventory = target.GetInventory();

        var targetExistingResourceContent = targetInventory.GetExistingResourceContent();

        List<ResourceCostTuple> executionCost = new List<ResourceCostTuple>();

        foreach (var resource in targetExistingResourceContent)
        {
            int freeResourceAmount = resource.Value.GetFreeAmount();

            // Only free amounts above zero are taken. For example, 5 free grain and 0 free cloth
            // give one tuple.
            if (freeResourceAmount > 0)
            {
                executionCost.Add(new ResourceCostTuple(resource.Key, freeResourceAmount));
            }
        }

        // A store with nothing free returns null rather than an empty list.
        if (executionCost.Count == 0)
        {
            return null;
        }

        return executionCost;
    }
}
