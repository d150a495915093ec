using static Logger;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A zone-bound goal for cutting up meat, with a produce goal state for Meat. Its reservations are
/// recorded in the reservers list owned by the GButcherAnimal goal passed in.
/// </summary>
public class GCutUpMeat : AIGoal
{
	private List<AIAgent> reservers;
	private ResourceName resource;

	public GCutUpMeat(Zone zone, GButcherAnimal sharedReserverGoal) : base(zone, null)
	{
		// This shares the butcher goal's list object rather than copying it. Reserve and
		// FreeReservation here therefore also change what GButcherAnimal sees, and a null argument
		// throws.
		reservers = sharedReserverGoal.reservers;
		resource = ResourceName.Meat;
		goalName = "GCutUpMeat";

		speechBubbleIcon = EconomyManager.instance.GetResourceIcon(resource);
		priorityLayer = AIGoalPriorityLayer.Standard;

		// AddProduceGoalState runs after resource is set, because it reads that field.
		AddProduceGoalState(resource);
	}

	public override void BeginExecution()
	{
	}

	public override void EndExecution()
	{
	}

	public override float CalculatePriority(AIAgent aiAgent)
	{
		return AIGoalPriorities.basePriorities["GCutUpMeat"];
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
