/*
 * Keeps the list of agents that have reserved this target, each paired with the plan step the
 * reservation serves. ReserveAsPlanTarget and FreeAsPlanTarget change the list, and the query
 * methods read it. Serialize writes the pairs as two index-matched arrays of IDs. LoadSaveData
 * does nothing, and BindSaveData rebuilds the pairs by looking up each saved ID in its database.
 */
using System.Collections;
using System.Collections.Generic;

public class AgentPlanReservableModule : ISerializable
{
    /// <summary>
    /// Kept in insertion order, and duplicates are allowed because reserving never checks for an
    /// existing pair.
    /// </summary>
    private List<PlannedAgents> plannedAgents;

    public AgentPlanReservableModule()
    {
        plannedAgents = new List<PlannedAgents>();
    }

    public ISerializableItem Serialize()
    {
        AgentPlanReservableModuleSaveData saveData = new AgentPlanReservableModuleSaveData();
        // Parallel arrays: index i in both arrays describes the same reservation.
        saveData.agentIDs = new string[plannedAgents.Count];
        saveData.stepIDs = new int[plannedAgents.Count];
        for (int i = 0; i < plannedAgents.Count; i++)
        {
            saveData.agentIDs[i] = plannedAgents[i].agent.AIAgentType.GetID();
            saveData.stepIDs[i] = plannedAgents[i].step.GetNumID();
            // A step missing from the step database is only logged and is still written, so on
            // binding that ID finds no step and the pair is dropped.
            if (!AIManager.instance.activityPlanStepDB.ContainsKey(saveData.stepIDs[i]))
            {
                Logger.LogAllError("Step is null on saving " + plannedAgents[i].step.activity.GetActivityFullName());
                if (plannedAgents[i].agent.AIAgentType is ActiveNPC activeNPC)
                {
                    Logger.LogAllError(activeNPC.baseNPC.GetFullName());
                }
            }
        }
        return saveData;
    }
    
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        AgentPlanReservableModuleSaveData castSaveData = (AgentPlanReservableModuleSaveData)saveData;
        for (int i = 0; i < castSaveData.agentIDs.Length; i++)
        {
            PlannedAgents newPlan = new PlannedAgents()
            {
                agent = (((IAIAgentType)Utils.GetDBItemByID(castSaveData.agentIDs[i]))?.GetAgent()),
                step = AIManager.instance.activityPlanStepDB.GetItemByID(castSaveData.stepIDs[i])
            };
            if (newPlan.step == null)
            {
                Logger.LogAllError("Step is null on binding");
            }
            if (newPlan.agent == null)
            {
                Logger.LogAllError("Agent is null on binding");
            }
            // Pairs with an unresolved agent or step are skipped, so the rebuilt list can be
            // shorter than the saved arrays.
            if (newPlan.agent != null && newPlan.step != null)
            {
                plannedAgents.Add(newPlan);
            }
        }
        yield break;
    }

    public IEnumerator AfterLoadingFinished()
    {
        yield break;
    }

    public void ReserveAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        PlannedAgents newPlan = new PlannedAgents()
        {
            agent = agent,
            step = planStep
        };
        
        // Null arguments are logged but not thrown; such a pair is never stored, so every stored
        // pair has a non-null agent and step.
        if (planStep == null)
        {
            Logger.LogAllError("Step is null on reserving");
        }
        if (agent == null)
        {
            Logger.LogAllError("Agent is null on reserving");
        }
        if (newPlan.agent != null && newPlan.step != null)
        {
            plannedAgents.Add(newPlan);
        }
    }

    /// <summary>
    /// Removes only the first pair matching both agent and step, so a duplicate reservation stays;
    /// with no match the list is left unchanged.
    /// </summary>
    public void FreeAsPlanTarget(AIAgent agent, ActivityPlanStep planStep)
    {
        for (int i = 0; i < plannedAgents.Count; i++)
        {
            if (plannedAgents[i].agent == agent && plannedAgents[i].step == planStep)
            {
                plannedAgents.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Returns true if any reservation belongs to an agent other than ignoreReserver; for example
    /// [A, A] with A ignored gives false and [A, B] gives true, while null ignores no one.
    /// </summary>
    public bool HasPlannedReserver(AIAgent ignoreReserver)
    {
        foreach (PlannedAgents reserver in plannedAgents)
        {
            if (reserver.agent != ignoreReserver)
            {
                return true;
            }
        }
        return false;
    }

    public List<AIAgent> GetReservers()
    {
        // One entry per reservation, so an agent holding several steps appears several times.
        List<AIAgent> list = new List<AIAgent>(plannedAgents.Count + 1);
	
        foreach (PlannedAgents plannedAgent in plannedAgents)
        {
            list.Add(plannedAgent.agent);
        }
	
        return list;
    }
    
    public List<ReserverWithActivity> GetReserversWithActivity()
    {
        List<ReserverWithActivity> list = new List<ReserverWithActivity>(plannedAgents.Count + 1);
	
        foreach (PlannedAgents plannedAgent in plannedAgents)
        {
            // The step is non-null here because both reserving and binding store only pairs with a
            // step.
            list.Add(new ReserverWithActivity(plannedAgent.agent, plannedAgent.step.activity));
        }
	
        return list;
    }
    
    public List<PlannedAgents> GetPlannedReserversWithPlanStep()
    {
        // A copy of the list, so callers can add or remove entries without changing the
        // reservations.
        return new List<PlannedAgents>(plannedAgents);
    }
}
