/*
 * Zone goal for filling a brewing barrel with fermented wort, with a goal-state name built from
 * the resource name. Priority comes from CalculateResourceProductionPriority for beer barrels.
 * That call is given this goal's base priority, its dynamic range and the count of executions in
 * progress, which BeginExecution and EndExecution keep up to date.
 */
using UnityEngine;


public class GStartBrewingBeer : AIGoal
{
    int executionCounter = 0;
    
    public GStartBrewingBeer(Zone zone) : base(zone)
    {
        goalName = "GStartBrewingBeer";

        AddGoalState("NPC_fillBrewingBarrel" + ResourceName.FermentedWort.ToString(), true, true);

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.BeerBarrel);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {
        executionCounter++;
    }

    public override void EndExecution()
    {
        executionCounter--;
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return CalculateResourceProductionPriority(ResourceName.BeerBarrel, AIGoalPriorities.basePriorities["GStartBrewingBeer"], AIGoalPriorities.dynamicRanges["GStartBrewingBeer"], executionCounter);
    }
}
