/*
 * Abstract base for structure-removal goals that records which agents hold a reservation. Any
 * agent may reserve, and subclasses check reservedAgents to add one point to a holder's priority.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class GRemoveStructure : AIGoal
{
    protected List<AIAgent> reservedAgents;

    protected GRemoveStructure(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        reservedAgents = new List<AIAgent>();

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Deconstruct);

        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }

    /// <summary>
    /// List.Add allows duplicates, and each FreeReservation removes only one matching entry.
    /// </summary>
    public override void Reserve(AIAgent aiAgent)
    {
        reservedAgents.Add(aiAgent);
    }

    public override void FreeReservation(AIAgent aiAgent)
    {
        reservedAgents.Remove(aiAgent);
    }
}
