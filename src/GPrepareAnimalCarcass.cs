/*
 * Defines a goal that asks for a carcass to be prepared in a zone, at a constant base priority. It
 * shares its reservation list with a butcher goal.
 */
using System.Collections.Generic;
using UnityEngine;

public class GPrepareAnimalCarcass : AIGoal
{
    List<AIAgent> reservers;

    public GPrepareAnimalCarcass(Zone zone, GButcherAnimal sharedReserverGoal) : base(zone)
    {
        // The list object comes from the butcher goal, so reservations made through either goal
        // land in the same list. This goal's priority never reads it.
        reservers = sharedReserverGoal.reservers;

        goalName = "GPrepareAnimalCarcass";
        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Meat);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddGoalState("NPC_AnimalCarcassPrepared", true, true);
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GPrepareAnimalCarcass"];
    }

    //Checks if it is possible to attempt satisfying the goal in the current world state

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
