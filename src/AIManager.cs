/*
 * Runs the per-frame AI loop and holds the shared AI services: the plan-step database, the
 * plan-step factory and the agent-need factory. Agents add and remove themselves through
 * RegisterAgent and DeregisterAgent, and every frame that is not loading walks the registered list
 * in three fixed passes. Fights report their grid cells through OnCombatAtPosition, and the last
 * step of the same frame handles and clears them. Agents near each cell are found by scanning the
 * coarse herbivore, carnivore and NPC grids. Only the plan-step database is written to and read
 * from save data.
 */
using OdinSerializer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Grid cells where combat was reported since the last frame; being a set, several reports for
    /// one cell in a frame are handled once.
    /// </summary>
    HashSet<Vector3Int> combatPositions = new HashSet<Vector3Int>();

    /// <summary>
    /// Supplies combatDistance, the radius used when looking for agents affected by a fight.
    /// </summary>
    public FightingData fightingData;

    /// <summary>
    /// Static handle set in Awake; the rest of the code reaches this manager through it.
    /// </summary>
    public static AIManager instance;

    public ActivityPlanStepDB activityPlanStepDB;

    ActivityPlanStepFactory activityPlanStepFactory;
    Needs.AgentNeedFactory agentNeedFactory;

    /// <summary>
    /// Update iterates this list; an agent that is never registered gets no movement, range or
    /// fighting updates here.
    /// </summary>
    List<AIAgent> activeAgents; //Agents that are currently in memory

    //On Agents Removed
    public OnAIAgentChanged onAgentRemoved;

    /// <summary>
    /// Builds all helper objects in Awake, so callers must not use this manager before it has
    /// woken.
    /// </summary>
    private void Awake()
    {
        instance = this;

        activityPlanStepDB = new ActivityPlanStepDB(); ;
        activityPlanStepFactory = new ActivityPlanStepFactory();

        agentNeedFactory = new Needs.AgentNeedFactory();

        activeAgents = new List<AIAgent>();

        onAgentRemoved = new OnAIAgentChanged();
    }

    public void InitNewGameData()
    {

    }

    #region Save & Load
    public ISerializableItem Serialize()
    {
        AIManagerSaveData aiManagerSaveData = new AIManagerSaveData();

        // Only the plan-step database goes into the save; the agent list and pending combat cells
        // are rebuilt at runtime.
        aiManagerSaveData.activityPlanStepDB = (ObjectDBSaveData <ActivityPlanStepSaveData > )activityPlanStepDB.Serialize();

        return aiManagerSaveData;
    }

    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        AIManagerSaveData aiManagerSaveData = (AIManagerSaveData)saveData;

        // MoveNext advances the nested coroutine once, so only the part of the database's loading
        // before its first yield runs here.
        activityPlanStepDB.LoadSaveData(aiManagerSaveData.activityPlanStepDB).MoveNext();

        yield return 0;
    }

    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        AIManagerSaveData aiManagerSaveData = (AIManagerSaveData)saveData;

        activityPlanStepDB.BindSaveData(aiManagerSaveData.activityPlanStepDB).MoveNext();

        yield return 0;
    }

    /// <summary>
    /// Load runs in three phases: LoadSaveData reads values, BindSaveData resolves references, and
    /// AfterLoadingFinished runs last. Each phase is passed on to the plan-step database.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        activityPlanStepDB.AfterLoadingFinished().MoveNext();

        yield break;
    }
    #endregion

    /// <summary>
    /// Factory wrappers let plan steps and needs be created or restored through AIManager.instance
    /// without holding the factories.
    /// </summary>
    public ActivityPlanStep RestoreActivityPlanStep(ActivityPlanStepSaveData activityPlanStepSaveData)
    {
        return activityPlanStepFactory.RestoreActivityPlanStep(activityPlanStepSaveData);
    }

    public ActivityPlanStep CreateActivityPlanStep(GOAPPlanner.GOAPEdge parentEdge, AIAgent aiAgent)
    {
        return activityPlanStepFactory.CreateActivityPlanStep(parentEdge, aiAgent);
    }

    public Needs.AgentNeedDefinition GetNPCNeedDefinition(Needs.AgentNeedName agentNeedName)
    {
        return agentNeedFactory.GetNPCNeedDefinition(agentNeedName);
    }

    public Needs.AgentNeedDefinition GetAnimalNeedDefinition(Needs.AgentNeedName agentNeedName)
    {
        return agentNeedFactory.GetAnimalNeedDefinition(agentNeedName);
    }

    public Needs.AgentNeed CreateAgentNeed(AgentType agentType, Needs.AgentNeedName agentNeedName, AIAgent forAgent)
    {
        return agentNeedFactory.CreateAgentNeed(agentType, agentNeedName, forAgent);
    }

    public Needs.AgentNeed RestoreAgentNeed(AgentType agentType, Needs.AgentNeedSaveData agentNeedSaveData, AIAgent forAgent)
    {
        return agentNeedFactory.RestoreAgentNeed(agentType, agentNeedSaveData, forAgent);
    }

    /// <summary>
    /// No duplicate check is made, so registering one agent twice updates it twice per frame.
    /// </summary>
    public void RegisterAgent(AIAgent agent)
    {
        activeAgents.Add(agent);
    }

    public void DeregisterAgent(AIAgent agent)
    {
        // Remove drops the first matching entry only. The event below fires even if the agent was
        // not in the list.
        activeAgents.Remove(agent);

        //Announce that the AI was removed
        onAgentRemoved.Invoke(agent);
    }

    public void OnCombatAtPosition(Vector3Int posInGrid)
    {
        combatPositions.Add(posInGrid);
    }

    /// <summary>
    /// Appends to affectedAgents each herbivore, carnivore and NPC within combatDistance of pos. It
    /// converts the search square into the coarse grids' cells, then checks each candidate's exact
    /// grid position.
    /// </summary>
    void GetCombatAffectedAgentsInCells(Vector3Int pos, List<AIAgent> affectedAgents)
    {
        var herbivoreGrid = WorldManager.instance.herbivoreGrid;
        var carnivoreGrid = WorldManager.instance.carnivoreGrid;
        var allNPCGrid = WorldManager.instance.allNPCGrid;

        // The coarse grids store agents per block of lowResGridScale cells, so full-grid
        // coordinates are divided by this factor.
        int lowResGridScale = AnimalManager.instance.animalData.animalLowResGridScaleFactor;
        // The herbivore grid's dimensions bound the scan for all three grids.
        int width = herbivoreGrid.grid.GetLength(0);
        int height = herbivoreGrid.grid.GetLength(1);
        
        float effectDist = fightingData.combatDistance;
        // Comparing squared lengths avoids a square root per agent.
        float sqrEffectDist = (effectDist) * (effectDist);
        // Example: pos.x 40, combatDistance 5, scale 8 gives 35/8 = 4.375 and 45/8 = 5.625,
        // truncated to coarse columns 4 and 5. The clamp keeps searches at the map edge inside the
        // array.
        int minX = (int)Mathf.Clamp((pos.x - effectDist)/ lowResGridScale, 0, width - 1);
        int maxX = (int)Mathf.Clamp((pos.x + effectDist) / lowResGridScale, 0, width - 1);
        int minY = (int)Mathf.Clamp((pos.y - effectDist) / lowResGridScale, 0, height - 1);
        int maxY = (int)Mathf.Clamp((pos.y + effectDist) / lowResGridScale, 0, height - 1);

        // The coarse cell range is inclusive at both ends, so a cell that holds the edge of the
        // radius is still scanned.
        for (int x = minX; x <= maxX; x++)
        {
            for (int y = minY; y <= maxY; y++)
            {
                Vector3Int loc = new Vector3Int(x, y, 0);

                foreach(var activeAnimal in herbivoreGrid.GetTargets(loc))
                {
                    var dif = activeAnimal.AIAgent.GetPosInGrid() - pos;

                    // Coarse cells can hold agents outside the circle, so this exact check filters
                    // them out.
                    if(dif.sqrMagnitude <= sqrEffectDist)
                    {
                        affectedAgents.Add(activeAnimal.AIAgent);
                    }
                }

                foreach (var activeAnimal in carnivoreGrid.GetTargets(loc))
                {
                    var dif = activeAnimal.AIAgent.GetPosInGrid() - pos;

                    if (dif.sqrMagnitude <= sqrEffectDist)
                    {
                        affectedAgents.Add(activeAnimal.AIAgent);
                    }
                }

                foreach (var activeNPC in allNPCGrid.GetTargets(loc))
                {
                    var dif = activeNPC.AIAgent.GetPosInGrid() - pos;

                    if (dif.sqrMagnitude <= sqrEffectDist)
                    {
                        affectedAgents.Add(activeNPC.AIAgent);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles every combat cell reported this frame. For each cell it collects the nearby agents,
    /// sorts them by combat state, then tells each one about the fight.
    /// </summary>
    void TriggerCombatPositions()
    {
        foreach(var pos in combatPositions)
        {
            // A fresh list per cell keeps agents near one fight out of the next fight's lists.
            List<AIAgent> affectedAgents = new List<AIAgent>();

            GetCombatAffectedAgentsInCells(pos, affectedAgents);

            // Capacity is the affected count, the most either list can hold.
            List<AIAgent> fleeingAgents = new List<AIAgent>(affectedAgents.Count);
            List<AIAgent> fightingAgents = new List<AIAgent>(affectedAgents.Count);

            // Agents in any other combat state still get the notification below but are in neither
            // list.
            foreach(AIAgent aiAgent in affectedAgents)
            {
                var combatState = aiAgent.GetCombatState();

                if(combatState == AIAgent.CombatState.Fleeing)
                {
                    fleeingAgents.Add(aiAgent);
                }
                else if(combatState == AIAgent.CombatState.Fighting)
                {
                    fightingAgents.Add(aiAgent);
                }
            }

            // All agents are sorted first, so every one sees the full fleeing and fighting lists
            // for this cell.
            foreach(var aiAgent in affectedAgents)
            {
                aiAgent.OnCombatInArea(pos, fleeingAgents, fightingAgents);
            }
        }

        // Clearing after the loop limits each report to one frame; cells are reported afresh each
        // frame.
        combatPositions.Clear();
    }

    /// <summary>
    /// Runs three separate passes over all agents, so every agent has moved before any range check
    /// and every range check is done before any fighting update.
    /// </summary>
    public void Update()
    {
        // No AI work runs while a load is in progress, so agents are not updated against
        // half-restored state.
        if(LoadingManager.instance.IsLoading())
        {
            return;
        }

        foreach (AIAgent aiAgent in activeAgents)
        {
            aiAgent.UpdateAgentMovement();
        }

        foreach (AIAgent aiAgent in activeAgents)
        {
            aiAgent.UpdateOutOfRangeNearbyAgents();
        }

        foreach (AIAgent aiAgent in activeAgents)
        {
            aiAgent.UpdateAgentFighting();
        }

        // Runs last, so combat cells reported during the fighting pass are handled in the same
        // frame.
        TriggerCombatPositions();
    }
}
