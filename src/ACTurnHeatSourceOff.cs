/*
 * Plans and carries out turning off a lit fireplace once the global temperature rises above the
 * upper turn-on/off threshold. TryCalculateContext picks the target during planning. It filters by
 * distance, by the NPC's demesne work role and by reservations held by other heat-managing agents.
 * ExecuteActivitySteps waits out the execution time and then switches that target off, consuming
 * no resources.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACTurnHeatSourceOff : ManageHeatSourceActivity
{
    public ACTurnHeatSourceOff(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) :  
        base(aiAgent, sfxData, bonusEquipments, string.Empty) {}
   
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        Vector2 thresholds = WeatherManager.instance.weatherData.heatSourceTurnOnOffThreshold;

        // Only thresholds.y, the upper bound, matters here, while ACTurnHeatSourceOn uses
        // thresholds.x. A temperature between the two triggers neither activity.
        if (WeatherManager.instance.globalTemperature > thresholds.y)
        {
            bool onlyCheckNightTime = false;
            float nightTimeSearchRadius = 0;

            // For the night-time goal, the search is limited to nightTimeRadiusSearch and the
            // demesne role filter below is skipped.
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
                // && binds before ||, so Laborer is chosen for a ruling member whose organization
                // has no labourers, or for any labourer of the demesne. Otherwise the jailor and
                // soldier checks follow, and an NPC with none of these roles gets no edge.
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

            // The list is sorted by distance, so this returns the nearest target that is lit and
            // not claimed by another agent's heat activity.
            foreach (var target in demesneTargets)
                if (!HasReserverForGoal(target) && ((IHeatSource)((Structure)target).GetStructureBehavior()).IsHeatSourceActive())    
                    return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, weight);                            
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        float targetTime = CalculateTargetTime(baseExecutionTime);
        
        yield return ExecuteForTime(targetTime);
        
        // An interrupted run leaves the fireplace lit and executedSuccessfuly unset.
        if(!executionInterrupted)
        {
            ((IHeatSource)((Structure)activityExecutionTarget).GetStructureBehavior()).TurnOff();
            executedSuccessfuly = true;
        }
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) 
    {
        return null; 
    }
}
