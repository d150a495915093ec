/*
 * Loads every NPC and animal need definition from Resources once and indexes each by need name.
 * Those two lookups are then used to create fresh needs or rebuild saved ones. A restored need is
 * first created normally, which rolls a starting buffer, and then has that buffer overwritten with
 * the saved values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Needs
{
    public class AgentNeedFactory
    {
        private Dictionary<AgentNeedName, AgentNeedDefinition> npcNeedDefinitionsDict;
        private Dictionary<AgentNeedName, AgentNeedDefinition> animalNeedDefinitionsDict;

        //Hardcode resource names to need definitions
        public AgentNeedFactory()
        {
            // Dictionary.Add below throws ArgumentException if two definitions in one folder share
            // a needName, so each name may appear only once per folder.
            var npcNeedDefinitions = Resources.LoadAll<AgentNeedDefinition>("ScriptableObjects/AgentNeedDefinitions/NPC/");
            var animalNeedDefinitions = Resources.LoadAll<AgentNeedDefinition>("ScriptableObjects/AgentNeedDefinitions/Animal/");
            npcNeedDefinitionsDict = new Dictionary<AgentNeedName, AgentNeedDefinition>();
            animalNeedDefinitionsDict = new Dictionary<AgentNeedName, AgentNeedDefinition>();
            
            foreach (var npcNeedDefinition in npcNeedDefinitions)
            {
                npcNeedDefinitionsDict.Add(npcNeedDefinition.needName, npcNeedDefinition);
            }
            
            foreach (var animalNeedDefinition in animalNeedDefinitions)
            {
                animalNeedDefinitionsDict.Add(animalNeedDefinition.needName, animalNeedDefinition);
            }
        }

        /// <summary>
        /// Returns null when no NPC definition exists for the name, whereas CreateAgentNeed's
        /// indexer throws KeyNotFoundException in that case.
        /// </summary>
        public AgentNeedDefinition GetNPCNeedDefinition(AgentNeedName need)
        {
            if (npcNeedDefinitionsDict.ContainsKey(need))
            {
                return  npcNeedDefinitionsDict[need];
            }
            return null;
        }
        
        public AgentNeedDefinition GetAnimalNeedDefinition(AgentNeedName need)
        {
            if (animalNeedDefinitionsDict.ContainsKey(need))
            {
                return  animalNeedDefinitionsDict[need];
            }
            return null;
        }
        

        /// <summary>
        /// Creates the proper needs depending on the agent type
        /// </summary>
        /// <param name="agentType"></param>
        /// <param name="agentNeedName"></param>
        /// <param name="forAgent"></param>
        /// <returns>The created need</returns>
        public AgentNeed CreateAgentNeed(AgentType agentType, AgentNeedName agentNeedName, AIAgent forAgent)
        {
            // Only NPC and Animal are handled; any other agent type throws.
            switch (agentType)
            {
                case AgentType.NPC:
                    return npcNeedDefinitionsDict[agentNeedName].CreateNeed(forAgent);
                case AgentType.Animal:
                    return animalNeedDefinitionsDict[agentNeedName].CreateNeed(forAgent);
                default:
                    throw new ArgumentOutOfRangeException(nameof(agentType), agentType, null);
            }
        }

        public AgentNeed RestoreAgentNeed(AgentType agentType, AgentNeedSaveData agentNeedSaveData, AIAgent forAgent)
        {
            AgentNeed agentNeed = null;
            switch (agentType)
            {
                case AgentType.NPC:
                    // The saved int is cast back to AgentNeedName to select the definition.
                    agentNeed = npcNeedDefinitionsDict[(AgentNeedName)agentNeedSaveData.needName].CreateNeed(forAgent);
                    break;
                case AgentType.Animal:
                    agentNeed = animalNeedDefinitionsDict[(AgentNeedName)agentNeedSaveData.needName].CreateNeed(forAgent);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(agentType), agentType, null);
            }

            // A single MoveNext is enough because LoadSaveData does all its work before its yield
            // break.
            agentNeed.LoadSaveData(agentNeedSaveData).MoveNext();
            return agentNeed;
        }
        
    }
}
