/*
 * Lets an NPC clear the barrel from a brewing station of one configured structure type when that
 * barrel holds something the current zone does not keep. The goal zone decides the allowed
 * contents: FermentedWort in a brewery, WineBarrel or MeadBarrel in a cellar, and nothing in any
 * other zone. A station qualifies when it is not empty, has a barrel, is not reserved under
 * IsOrHasPlannedReservers, and is not filled with an allowed content. TryCalculateContext applies
 * this filter using the planning node's goal, TryGetValidTargets using the agent's current goal,
 * and ExecuteActivitySteps rechecks it before and after the timed wait before calling ClearBarrel.
 */
using System.Collections;
using System.Collections.Generic;
using static Inventory;
using UnityEngine;
using StructureBehavior;

public class ACClearBrewingBarrel : AIActivity
{
    /// <summary>
    /// This is set once by the constructor and is also passed to the base as the sub name.
    /// ValidateTargetable accepts only structures of this type that also carry a
    /// BrewingStationBehavior.
    /// </summary>
    private StructureName structureName;

    /// <summary>
	/// Activities without specific resource production/consumption should always set this to None,
	/// so the NPC public resources won't be updated by this activity.
	/// Activities which only consume a resource that is not produced, should set this to Production.
	/// Activities which produce resources and are not an advertise, should set this to Condition.
	/// </summary>
	public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// ResourceFlowTarget type, used to calculate efficiency based on a resource flow - IE professionBuilding has 100 wood max. We want agents to take from Public inventory or from specific?
    /// Related to -> Target.GetMaxResourceSpace, which will use this to calculate >which< inventory space to check.
    /// When consuming -> Consume ToInventory type.
    /// </summary>
	public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// ResourceFlowTarget type, used to calculate efficiency based on a resource flow - IE professionBuilding has 100 wood max. We want agents to take from Public inventory or from specific?
    /// Related to -> Target.GetMaxResourceSpace, which will use this to calculate >which< inventory space to check.
    /// When producing -> Produce ToInventory type.
    /// </summary>
	public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    /// <summary>
    /// The weight and base execution time come from the caller, so one class can serve several
    /// station types with different costs.
    /// </summary>
    public ACClearBrewingBarrel(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, float baseExecutionTime, StructureName structureName, int weight): base(aiAgent, sfxData, bonusEquipments, structureName.ToString(), Debuffs.ActivityLaborCategory.None)
    {
        this.structureName = structureName;
        AddStateEffect("NPC_clearBrewing", true, true);
        this.weight = weight;
        requiresProfession = false;
        this.baseExecutionTime = baseExecutionTime;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        Structure structure = targetable as Structure;
        if (structure != null && structure.GetStructureAsset().structureName == structureName)
        {
            // Confirm that structure has specific BrewingBehavior here:
            var brewingBehavior = structure.GetStructureBehavior() as BrewingStationBehavior;
            if (brewingBehavior != null)
            {
                return true;
            }
        }
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var activityTargets = this.activityTargets;
        if (activityTargets.Count == 0)
        {
            return null;
        }

        // A zone that is neither a brewery nor a cellar leaves this list empty. In that case every
        // non-empty station with a barrel passes the content test below.
        List<ResourceName> allowedContentResources = new List<ResourceName>();
        if(node.GetGoal().GetZone().GetZoneBehaviour() is ZoneBehaviors.BreweryBehavior)
        {
            allowedContentResources.Add(ResourceName.FermentedWort);
        }
        else if(node.GetGoal().GetZone().GetZoneBehaviour() is ZoneBehaviors.CellarBehavior)
        {
            allowedContentResources.Add(ResourceName.WineBarrel);
            allowedContentResources.Add(ResourceName.MeadBarrel);
        }

        List<IAITargetable> clockWithMecaTargets = new List<IAITargetable>();

        foreach (IAITargetable target in activityTargets)
        {
            BrewingStationBehavior brewingBehavior = (target as Structure).GetStructureBehavior() as BrewingStationBehavior;
            // Stations that are empty, have no barrel, or are reserved according to
            // IsOrHasPlannedReservers are never candidates.
            if(brewingBehavior.IsEmpty() || !brewingBehavior.HasBarrel() || target.IsOrHasPlannedReservers(this.AIAgent))
            {
                continue;
            }

            bool hasValidContent = false;
            foreach(var resourceName in allowedContentResources)
            {
                if(brewingBehavior.IsFilledWithContent(resourceName))
                {
                    hasValidContent = true;
                    break;
                }
            }
            // A station filled with allowed content is left alone, so only foreign contents are
            // cleared. For example, in a cellar a barrel of MeadBarrel is skipped, while a barrel
            // of FermentedWort becomes a candidate.
            if(hasValidContent)
            {
                continue;
            }

            clockWithMecaTargets.Add(target);
        }

        if(clockWithMecaTargets.Count == 0)
        {
            return null;
        }

        List<IAITargetable> validTargets = SortTargetsByDistance(clockWithMecaTargets, this.AIAgent.GetPosInGrid(), 0);

        // The nearest remaining station becomes the edge target, at the constructor-supplied
        // weight.
        return new GOAPPlanner.GOAPEdge(this, validTargets[0], null, null, stateEffects, statePreconditions, node, this.weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        var activityTargets = this.activityTargets;
        if (activityTargets.Count == 0)
        {
            return null;
        }

        List<ResourceName> allowedContentResources = new List<ResourceName>();
        // This is the same filter as TryCalculateContext, except that the zone comes from the
        // agent's currentGoal instead of the planning node's goal.
        if(this.AIAgent.currentGoal.GetZone().GetZoneBehaviour() is ZoneBehaviors.BreweryBehavior)
        {
            allowedContentResources.Add(ResourceName.FermentedWort);
        }
        else if(this.AIAgent.currentGoal.GetZone().GetZoneBehaviour() is ZoneBehaviors.CellarBehavior)
        {
            allowedContentResources.Add(ResourceName.WineBarrel);
            allowedContentResources.Add(ResourceName.MeadBarrel);
        }

        List<IAITargetable> validClearableBrewingStations = new List<IAITargetable>();

        foreach (IAITargetable target in activityTargets)
        {
            BrewingStationBehavior brewingBehavior = (target as Structure).GetStructureBehavior() as BrewingStationBehavior;
            if(brewingBehavior.IsEmpty() || !brewingBehavior.HasBarrel() || target.IsOrHasPlannedReservers(this.AIAgent))
            {
                continue;
            }

            bool hasValidContent = false;
            foreach(var resourceName in allowedContentResources)
            {
                if(brewingBehavior.IsFilledWithContent(resourceName))
                {
                    hasValidContent = true;
                    break;
                }
            }
            if(hasValidContent)
            {
                continue;
            }
            validClearableBrewingStations.Add(target);
        }

        if(validClearableBrewingStations.Count == 0)
        {
            return null;
        }
        return SortTargetsByDistance(validClearableBrewingStations, this.AIAgent.posInGrid, 0);
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        var brewingStation = (this.activityExecutionTarget as Structure).GetStructureBehavior() as BrewingStationBehavior;
        
        // The state is checked before any time is spent. A station that emptied or lost its barrel
        // fails the activity at once.
        if(brewingStation.IsEmpty() || !brewingStation.HasBarrel())
        {
            executedSuccessfuly = false;
            yield break;
        }

        // The allowed list is rebuilt from the current goal's zone, matching TryGetValidTargets.
        List<ResourceName> allowedContentResources = new List<ResourceName>();
        if(this.AIAgent.currentGoal.GetZone().GetZoneBehaviour() is ZoneBehaviors.BreweryBehavior)
        {
            allowedContentResources.Add(ResourceName.FermentedWort);
        }
        else if(this.AIAgent.currentGoal.GetZone().GetZoneBehaviour() is ZoneBehaviors.CellarBehavior)
        {
            allowedContentResources.Add(ResourceName.WineBarrel);
            allowedContentResources.Add(ResourceName.MeadBarrel);
        }

        foreach(var resourceName in allowedContentResources)
        {
            if(brewingStation.IsFilledWithContent(resourceName))
            {
                executedSuccessfuly = false;
                yield break;
            }
        }

        float targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, true, null, true);

        // The station can change during the wait, so every condition is checked again. ClearBarrel
        // only runs if the station still qualifies and the wait was not interrupted.
        if(brewingStation.IsEmpty() || !brewingStation.HasBarrel())
        {
            executedSuccessfuly = false;
            yield break;
        }

        foreach(var resourceName in allowedContentResources)
        {
            if(brewingStation.IsFilledWithContent(resourceName))
            {
                executedSuccessfuly = false;
                yield break;
            }
        }

        if (!IsExecutionInterrupted())
        {
            this.executedSuccessfuly = true;

            brewingStation.ClearBarrel();
        }
        else
        {
            executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // Returns the consumption of the current transaction, or null while there is none.
        if(transaction == null)
        {
            return null;
        }

        return transaction.consumption;
    }
}
