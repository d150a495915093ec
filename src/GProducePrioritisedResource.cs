/*
 * Standard-layer goal to produce one named resource. Its priority is a resource-production score
 * fed with how many agents currently reserve the goal. Any agent may reserve, and Reserve and
 * FreeReservation keep the reserver list in step. The optional flag switches the current-goal
 * bonus to time-based.
 */
using System.Collections.Generic;

public class GProducePrioritisedResource : AIGoal
{
    private ResourceName resource;
    /// <summary>
    /// A List allows duplicates, so an agent reserved twice counts twice until it is freed twice.
    /// </summary>
    private List<AIAgent> reservers = new List<AIAgent>();

    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; }

    public GProducePrioritisedResource(Zone zone, ResourceName resource, bool timeBasedBonus = false) : base(zone, null)
    {
        this.resource = resource;
        goalName = $"GProducePrioritisedResource{resource.ToString()}";
        
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(resource);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddProduceGoalState(resource);

        if (timeBasedBonus)
        {
            // Without the flag, this get-only property keeps the enum's default value.
            currentGoalBonusUsage = CurrentGoalBonusUsage.TimeBased;
        }
    }

    public override void BeginExecution()
    {
        
    }

    public override void EndExecution()
    {
        
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return CalculateResourceProductionPriority(resource, AIGoalPriorities.basePriorities["GProducePrioritisedResource"],
            AIGoalPriorities.dynamicRanges["GProducePrioritisedResource"], reservers.Count);
    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }

    public override void Reserve(AIAgent aiAgent)
    {
        reservers.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservers.Remove(aiAgent);
    }
}
