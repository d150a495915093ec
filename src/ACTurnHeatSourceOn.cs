/*
 * Plans and carries out lighting a fireplace, refuelling it if needed, when the global temperature
 * falls below the lower threshold. TryCalculateContext fixes both the target and its cost through
 * the edge's consumption list. ExecuteActivitySteps reads that list back from the current plan
 * step to decide whether to refill, and GetExecutionCost reports the same list. Its decoy effect
 * NPC_hasLitFire is the precondition ACWarmUp adds when warming depends on a fireplace being lit
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACTurnHeatSourceOn : ManageHeatSourceActivity
{
    public ACTurnHeatSourceOn(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments, ProductionRecipe recipe, int weight, string suffix) :
        base(aiAgent, sfxData, bonusEquipments, suffix)
    {
       // Set after the base constructor, so it replaces the default weight of 4 assigned there.
       this.weight = weight;
        ProcessRecipe(recipe);
        AddStateEffect("NPC_hasLitFire", true, isDecoy: true);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        Vector2 thresholds = WeatherManager.instance.weatherData.heatSourceTurnOnOffThreshold;

        // Uses thresholds.x: with thresholds (5, 15), lighting is planned below 5, and
        // ACTurnHeatSourceOff acts above 15.
        if (WeatherManager.instance.globalTemperature < thresholds.x)
        {
            bool onlyCheckNightTime = false;
            float nightTimeSearchRadius = 0;

            if (node.GetGoal() is GManageHeatSourceAtNight)
            {
                onlyCheckNightTime = true;
                nightTimeSearchRadius = nightTimeRadiusSearch;
            }

            List<IAITargetable> validTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid(), nightTimeSearchRadius);
            if (validTargets.Count == 0)
                return null;
    
            List<IAITargetable> demesneTargets;
            
            ActiveNPC activeNPC = (ActiveNPC)AIAgent.AIAgentType;
            WorldOrganization worldOrg = activeNPC.GetWorldOrganization();

            if (!onlyCheckNightTime && worldOrg.IsRulingOrganization())
            {
                demesneTargets = new List<IAITargetable>();

                ZoneAsset.DemesneHeatManagementGroup demesneHeatManagementGroup;
                if (activeNPC.IsRulingMember() && worldOrg.GetWorkGroups()[WorkGroupName.Labourers].Count == 0 || activeNPC.worldNPC.IsLabourerOfDemesne())
                    demesneHeatManagementGroup = ZoneAsset.DemesneHeatManagementGroup.Laborer;
                else if (activeNPC.worldNPC.IsJailorOfDemesne())
                    demesneHeatManagementGroup = ZoneAsset.DemesneHeatManagementGroup.Jailor;
                else if (activeNPC.worldNPC.GetAssignedWorkGroupName() == WorkGroupName.Soldiers)
                    demesneHeatManagementGroup = ZoneAsset.DemesneHeatManagementGroup.Soldier;
                else
                    return null;

                // Dismantlers and social climbers don't manage heat sources in the ruling demesne zone

                foreach (var target in validTargets)
                    if (((Structure)target).GetOwningZone().GetZoneAsset().demesneHeatManagementGroup == demesneHeatManagementGroup)
                        demesneTargets.Add(target);
            }
            else
                demesneTargets = validTargets;

            // Three passes in priority order, each returning the first unreserved hit in distance
            // order. The first takes an unlit fireplace that needs no refill and plans it with no
            // consumption, so it costs nothing.
            foreach (var target in demesneTargets) 
                if (!HasReserverForGoal(target) && !((IHeatSource)((Structure)target).GetStructureBehavior()).IsHeatSourceActive() && !((IHeatSource)((Structure)target).GetStructureBehavior()).RequiresRefill())
                    return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, weight);

            // Any unlit, unreserved fireplace reaching this pass needs a refill, since the others
            // were taken above, so the recipe's consumption is attached.
            foreach (var target in demesneTargets)
                if (!HasReserverForGoal(target) && !((IHeatSource)((Structure)target).GetStructureBehavior()).IsHeatSourceActive())
                    return new GOAPPlanner.GOAPEdge(this, target, transaction.consumption, null, stateEffects, statePreconditions, node, weight);

            // Last comes a fireplace that is already lit but needs a refill; execution refills it
            // and turns it on.
            foreach (var target in demesneTargets)
                if (!HasReserverForGoal(target) && ((IHeatSource)((Structure)target).GetStructureBehavior()).RequiresRefill())
                    return new GOAPPlanner.GOAPEdge(this, target, transaction.consumption, null, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        float targetTime = CalculateTargetTime(baseExecutionTime);
        
        yield return ExecuteForTime(targetTime);

        if (!executionInterrupted)
        {   
            IHeatSource heatSource = (IHeatSource)((Structure)activityExecutionTarget).GetStructureBehavior();

            // Returned a list with resource cost, also means had enough resources
            if (AIAgent.CAPlanStep.consumption.Count > 0)
                heatSource.Refill();
            
            heatSource.TurnOn();
            
            executedSuccessfuly = true;
        }
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        List<ResourceCostTuple> retValue = new List<ResourceCostTuple>();
		// Copies the current plan step's consumption whatever target is passed. An empty list
		// becomes null, matching the cost-free edge of the first pass.
		foreach (var cost in AIAgent.CAPlanStep.consumption)
			retValue.Add(new ResourceCostTuple(cost.Key, cost.Value));

		if (retValue.Count == 0)
			return null;

		return retValue;
    }
}
