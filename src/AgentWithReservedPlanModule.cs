/*
 * Declares a pair of an AI agent and its activity, plus save data holding parallel arrays of agent
 * IDs and step IDs.
 */
using System;
using System.Runtime.CompilerServices;

public class ReserverWithActivity
{
    public AIAgent agent;
    public AIActivity activity;
    public ReserverWithActivity(AIAgent agent, AIActivity activity)
    {
        this.agent = agent;
        this.activity = activity;
    }
}

[Serializable]
public class AgentPlanReservableModuleSaveData : ISerializableItem
{
    public string[] agentIDs;
    public int[] stepIDs;
}
