/*
 * Assigns members of a non-ruling organization to roles, each role defined by a set of goal types,
 * and tells the goal system which agent gets a bonus for which goal. Init builds the role tables
 * once and orders roles by the highest base priority among their goals. BindSaveData then restores
 * saved holders. AfterLoadingFinished subscribes to hour ticks and to member and work-group
 * events, and each of these rebuilds every assignment through TryRedistributeRoles. The
 * goal-facing queries only read the assignedMembers lists that redistribution fills.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using System.Linq;

public class OrganizationAIOrchestrator : ISerializable
{
    /// <summary>
    /// Describes one role: the goal types that define it, the work groups that may take it, how
    /// young members are treated, and who holds it right now. The same instances are shared by
    /// rolePriorityList and organizationOrchestrationRoleData, so a change made through either is
    /// seen by both.
    /// </summary>
    public  class FamilyOrchestrationRoleData
    {
        public FamilyAIOrchestratorRoles roleName;
        /// <summary>
        /// Members holding this role. It is rebuilt from empty on every redistribution and read by
        /// the bonus and role queries.
        /// </summary>
        public List<AIAgent> assignedMembers;
        /// <summary>
        /// A member qualifies only if, for each type here, one of its goal types is that type or
        /// derives from it. These types also map to this role for the bonus.
        /// </summary>
        public HashSet<Type> requiredGoalTypes;
        /// <summary>
        /// Not needed to qualify, but these types still map to this role for the bonus, count
        /// toward the current-goal match and count toward highestGoalPriority.
        /// </summary>
        public HashSet<Type> nonRequiredGoalTypes;
        /// <summary>
        /// Bitmask ANDed with the member's assigned work group value; any shared bit admits the
        /// member. prioritizedWorkGroupMask uses the same test, but a match only raises the
        /// member's rank.
        /// </summary>
        public int allowedWorkGroupMask;
        public int prioritizedWorkGroupMask;
        /// <summary>
        /// Number of members the role receives per redistribution. A value of 2 puts the role in
        /// the first two candidate layers; 0 keeps it out of every layer.
        /// </summary>
        public int maxRoleAssignee;
        /// <summary>
        /// Block excludes young members from the role. Prioritize ranks them higher when the
        /// earlier sort keys tie.
        /// </summary>
        public TeenagerPriority teenagerPriority;
        /// <summary>
        /// Largest base priority among this role's goal types, set in GenerateRoles and used to
        /// order rolePriorityList.
        /// </summary>
        public long highestGoalPriority;

        public FamilyOrchestrationRoleData()
        {
            // The goal type sets are left null here; GenerateRoles supplies them through object
            // initializers.
            assignedMembers = new List<AIAgent>();
        }

        /// <summary>
        /// Called at the start of each redistribution. The base version keeps whatever
        /// maxRoleAssignee was set at creation.
        /// </summary>
        public virtual void EvaluateMaxRoleAssignee(ActiveOrganization activeOrganization)
        {
            
        }
    }
    /// <summary>
    /// Role whose assignee count follows estimated daily meal demand instead of staying fixed.
    /// </summary>
    public class FamilyChefOrchestrationRoleData : FamilyOrchestrationRoleData
    {
        /// <summary>
        /// Divides the estimated cooking time per day by one working day. Example: 5 members eating
        /// 3 meals a day with multiplier 1, plus 3 tavern meals, give 18 meals; at 0.5 per meal and
        /// 8 working hours, 18 × 0.5 / 8 = 1.125, which rounds to 1. With 12 members and 6 tavern
        /// meals, 42 × 0.5 / 8 = 2.625, which rounds to 3.
        /// </summary>
        public override void EvaluateMaxRoleAssignee(ActiveOrganization activeOrganization)
        {
            int familyEstimatedMealsConsumption =  activeOrganization.GetActiveMembers().Count;
            float npcMealConsumptionPerDay = NPCManager.instance.npcData.dailyMealConsumption;
            float efficiency = NPCManager.instance.npcData.cookingWorkforceMultiplier;
            // Extra meals the organization reports for an inn or tavern, added on top of the
            // members' own consumption.
            int mealsSoldByTavern = activeOrganization.TryGetExtraEstimatedMealsFromInnOrTavern();
            float workingHoursInDay = NPCManager.instance.npcData.averageDailyWorkHours;
            

            // The two recipe times plus three transaction base times are divided by 3600, then two
            // are added. Example: 1800 + 3 × 60 + 1620 = 3600 gives 1 + 2 = 3.
            float secondsForOneMeal =
                (float)(EconomyManager.instance.productionRecipesLibrary["CollectWater"].recipeTimeTotalInSeconds
                + 3 * GameManager.instance.gameSettings.resourceTransactionBaseTime
                + EconomyManager.instance.productionRecipesLibrary["MakeMeal"].recipeTimeTotalInSeconds) / 3600f 
                + 2; // 2 Hours of purchasing activities etc 

            // Spreads one cooking round over the meals it yields: with 3 from above and 6 meals
            // per cooking, each meal costs 0.5.
            secondsForOneMeal /= NPCManager.instance.npcData.mealsProducedPerCooking;
            
            // Mathf.Max keeps at least one assignee even when the estimate rounds to 0, for
            // example with no active members.
            maxRoleAssignee = Mathf.Max(1, 
                Mathf.RoundToInt((familyEstimatedMealsConsumption * npcMealConsumptionPerDay * efficiency + mealsSoldByTavern) * secondsForOneMeal / workingHoursInDay));
        }
    }

    /// <summary>
    /// Snapshot of one eligible member, taken at the start of a redistribution before assignments
    /// are cleared.
    /// </summary>
    public class AssignableMemberData
    {
        public ActiveNPC member;
        /// <summary>
        /// Types of the member's externally owned and available goals, tested against each role's
        /// requiredGoalTypes.
        /// </summary>
        public HashSet<System.Type> goalSet;
        /// <summary>
        /// 1 when the member should rest to heal, else 0, so it can be compared directly in the
        /// sort.
        /// </summary>
        public int isSick;
        
        /// <summary>
        /// The role the member held before the clear, or Undefined. If the member held several,
        /// only the first one found in dictionary order is kept.
        /// </summary>
        public FamilyAIOrchestratorRoles lastRole;
    }
    
    /// <summary>
    /// Sort keys of one candidate for one role. Each key is 0 or 1, so subtracting two keys gives
    /// the comparison result.
    /// </summary>
    public struct RoleSortData
    {
        public ActiveNPC npc;
        public int stay;
        public int currentGoalMatch;
        public int isSick;
        public int isTeenPrioritized;
        public int prioritizedWorkGroup;
    }


    private ActiveOrganization organization;
    /// <summary>
    /// Role lookup by name, filled once in GenerateRoles. It stays empty for a ruling organization,
    /// which makes every query below return false, 0 or an empty list.
    /// </summary>
    private Dictionary<FamilyAIOrchestratorRoles, FamilyOrchestrationRoleData> organizationOrchestrationRoleData;
    /// <summary>
    /// Roles in descending highestGoalPriority after GenerateRoles. This order decides which role
    /// picks first within each candidate layer.
    /// </summary>
    private List<FamilyOrchestrationRoleData> rolePriorityList;
    /// <summary>
    /// Maps each goal type, required or not, to the single role that owns it. Lookups use the exact
    /// runtime type of a goal.
    /// </summary>
    private Dictionary<System.Type, FamilyAIOrchestratorRoles> goalTypeToFamilyOrchestrationRole;
    /// <summary>
    /// Position of each role in rolePriorityList. Index 0 is the highest-priority role, so larger
    /// values mean less important roles.
    /// </summary>
    private Dictionary<FamilyAIOrchestratorRoles, int> roleToIndexValue;
    
    /// <summary>
    /// Only creates empty collections; roles exist only after Init.
    /// </summary>
    public OrganizationAIOrchestrator(ActiveOrganization organization)
    {
        this.organization = organization;
        organizationOrchestrationRoleData = new Dictionary<FamilyAIOrchestratorRoles, FamilyOrchestrationRoleData>();
        rolePriorityList = new List<FamilyOrchestrationRoleData>();
        roleToIndexValue = new Dictionary<FamilyAIOrchestratorRoles, int>();
        goalTypeToFamilyOrchestrationRole = new Dictionary<Type, FamilyAIOrchestratorRoles>();
    }
    
    /// <summary>
    /// Must run only once: GenerateRoles adds to dictionaries that are never cleared, so a second
    /// call would throw on duplicate keys.
    /// </summary>
    public void Init()
    {
        if (organization.IsRulingOrganization()) return;
        GenerateRoles();
    }

    private void GenerateRoles()
    {
        // Every role below shares these two masks: the first decides who may take a role, the
        // second who is ranked higher.
        int liftAnimalAndVehicleGroups = 65543;
        int animalGroups = 65540;

        // The listed order is only a starting point; the sort below reorders roles by goal
        // priority. Only Housechef uses the subclass that recomputes its count; every other role
        // keeps 1, and ConstructionWorker alone blocks young members.
        rolePriorityList = new List<FamilyOrchestrationRoleData>
        {
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Storekeeper,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GOccupyStore),
                    typeof(GEmptyStore)
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
               roleName = FamilyAIOrchestratorRoles.Barkeeper,
               requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GOccupyBar),
                    typeof(GRefillBar),
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                    typeof(GOccupyBarNormal)
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Shopper,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GPurchaseResources),
                    typeof(GPurchaseAnimal),
                    typeof(GPurchaseResourcesAnimalFood),
                    typeof(GPurchaseBuildService)
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Farmer,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GPlantCrops),
                    typeof(GTreatCrops),
                    typeof(GHarvestCrops)
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Stablehand,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(AITamingGoal),
                    typeof(GFillFeeder),
                    typeof(GRelocateAnimal),
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                    typeof(GMilkCow),
                    typeof(GShearSheep),
                    typeof(GProduceEggs),
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.ConstructionWorker,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GBuildBlueprintNormal),
                    typeof(GRemoveStructureNormal)
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Block,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Supplier,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GCollectContractedResources),
                    typeof(GDeliverDeliveryContracts),
                    typeof(GCollectContractedResources),
                    typeof(GRelocatePrioritizedResources)
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                    typeof(GSupplyMineshaft),
                    typeof(GEmptyMineshaft)
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Housekeeper,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GStockOnFirewood),
                    typeof(GManageHeatSourceNormal),
                    typeof(GCollectTrash),
                    typeof(GCollectWrongStoredResources),
                    typeof(GStoreAnimalCorpse),
                    typeof(GRepairStructure),
                    typeof(GBuryNPC),
                    typeof(GEmptyLoadingSite)
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                    typeof(GRepairFishingNet)
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Gardener,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GPlantDecorativePlants),
                    typeof(GHarvestFruits),
                    typeof(GPlantRandomTree),
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            },
            new FamilyChefOrchestrationRoleData
            {
                roleName = FamilyAIOrchestratorRoles.Housechef,
                requiredGoalTypes = new HashSet<Type>
                {
                    typeof(GPrepareMeals),
                    typeof(GFinishCookMeal),
                },
                nonRequiredGoalTypes = new HashSet<Type>
                {
                },
                allowedWorkGroupMask = liftAnimalAndVehicleGroups,
                prioritizedWorkGroupMask = animalGroups,
                teenagerPriority = TeenagerPriority.Prioritize,
                maxRoleAssignee = 1
            }
        };

        foreach (var familyOrchestrationRoleData in rolePriorityList)
        {
            // Add throws if two roles share a roleName.
            organizationOrchestrationRoleData.Add(familyOrchestrationRoleData.roleName, familyOrchestrationRoleData);
        }
        
        foreach(KeyValuePair<FamilyAIOrchestratorRoles, FamilyOrchestrationRoleData> kv in organizationOrchestrationRoleData)
        {
            foreach (var goal in kv.Value.requiredGoalTypes)
            {
                // Add throws if a goal type appears under two roles, or in both sets of one role,
                // so each goal type must belong to exactly one role.
                goalTypeToFamilyOrchestrationRole.Add(goal, kv.Key);
            }

            foreach (var goal in kv.Value.nonRequiredGoalTypes)
            {
                goalTypeToFamilyOrchestrationRole.Add(goal, kv.Key);
            }
        }

        foreach (var orchestrationData in rolePriorityList)
        {
            long highestGoalPriority = 0;
            foreach (var goal in orchestrationData.requiredGoalTypes)
            {
                // Keys are the type's full name as Type.ToString returns it. A missing key leaves
                // goalPriority at 0, so a role whose goals are all unknown gets priority 0.
                AIGoalPriorities.basePriorities.TryGetValue(goal.ToString(), out long goalPriority);
                highestGoalPriority = Math.Max(highestGoalPriority, goalPriority);
            }

            foreach (var goal in orchestrationData.nonRequiredGoalTypes)
            {
                AIGoalPriorities.basePriorities.TryGetValue(goal.ToString(), out long goalPriority);
                highestGoalPriority = Math.Max(highestGoalPriority, goalPriority);
            }

            orchestrationData.highestGoalPriority = highestGoalPriority;
        }
        // Sorts descending by highestGoalPriority. List.Sort is not stable, so roles with equal
        // priority may come out in any order, and that order carries into roleToIndexValue.
        rolePriorityList.Sort((dataA, dataB) => (int)(dataB.highestGoalPriority - dataA.highestGoalPriority));
        
     
    
        for (int roleIndex = 0; roleIndex < rolePriorityList.Count; roleIndex++)
        {
            // Records each role's rank so GetWorstRoleValue can compare the roles held by one
            // member.
            roleToIndexValue.Add(rolePriorityList[roleIndex].roleName, roleIndex);
        }
    }
    
    /// <summary>
    /// Flattens assignments into two parallel lists, where entry i pairs npcIDs[i] with roleIDs[i];
    /// a member holding two roles yields two entries. Agents whose AIAgentType is not an ActiveNPC
    /// are left out.
    /// </summary>
    public ISerializableItem Serialize()
    {
        OrganizationAIOrchestratorSaveData saveData = new OrganizationAIOrchestratorSaveData();
        saveData.npcIDs = new List<int>();
        saveData.roleIDs = new List<int>();
        
        foreach (var kv in organizationOrchestrationRoleData)
        {
            foreach (var agent in kv.Value.assignedMembers)
            {
                if (agent.AIAgentType is ActiveNPC npc)
                {
                    saveData.npcIDs.Add(npc.GetNumID()); 
                    saveData.roleIDs.Add((int)kv.Key);
                }
            }
        }
        return saveData;
    }
    
    /// <summary>
    /// Nothing happens in this phase; all restoring is done in BindSaveData.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        yield break;
    }

    /// <summary>
    /// Needs Init to have run, because saved roles are restored only into roles present in
    /// organizationOrchestrationRoleData. Entries whose NPC ID is not found, or whose role is
    /// absent, are dropped.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        if (saveData == null) yield break;
        // The cast throws if a different save item type is passed.
        OrganizationAIOrchestratorSaveData orchestratorSaveData = (OrganizationAIOrchestratorSaveData)saveData;
        
        for (int saveIndex = 0; saveIndex < orchestratorSaveData.npcIDs.Count; saveIndex++)
        {
             // Relies on roleIDs being at least as long as npcIDs, as Serialize writes them in
             // pairs.
             FamilyAIOrchestratorRoles role = (FamilyAIOrchestratorRoles)orchestratorSaveData.roleIDs[saveIndex];
             ActiveNPC npc = NPCManager.instance.activeNPCDB.GetItemByID(orchestratorSaveData.npcIDs[saveIndex]);

             if (npc != null && organizationOrchestrationRoleData.TryGetValue(role, out var familyOrchestrationRoleData))
             {
                 familyOrchestrationRoleData.assignedMembers.Add(npc.AIAgent);
             }
        }
    }

    /// <summary>
    /// Subscribes every handler that triggers a redistribution, then redistributes once. That first
    /// pass clears the loaded assignments but still reads them as lastRole, so restored holders win
    /// ties through the stay key.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        organization.onActiveMemberAdded.AddListener(OnActiveNPChanged);
        organization.onActiveMemberRemoved.AddListener(OnActiveNPChanged);
        organization.onActiveMemberFainted.AddListener(OnActiveNPChanged);
        organization.onActiveMemberUnfainted.AddListener(OnActiveNPChanged);
        organization.worldOrganization.onWorkGroupRedistribution.AddListener(OnWorkGroupRedistributed);
        TryRedistributeRoles();
        yield break;
    }

    /// <summary>
    /// Removes exactly the listeners added in AfterLoadingFinished; without this, the hour tick
    /// would keep redistributing roles for a removed organization.
    /// </summary>
    public void OnRemoved()
    {
        GameManager.instance.onHourTick.RemoveListener(OnHourTick);
        organization.onActiveMemberAdded.RemoveListener(OnActiveNPChanged);
        organization.onActiveMemberRemoved.RemoveListener(OnActiveNPChanged);
        organization.onActiveMemberFainted.RemoveListener(OnActiveNPChanged);
        organization.onActiveMemberUnfainted.RemoveListener(OnActiveNPChanged);
        organization.worldOrganization.onWorkGroupRedistribution.RemoveListener(OnWorkGroupRedistributed);
    }
    
    /// <summary>
    /// Returns 200 when the agent holds the role that owns this goal's exact type, else 0. A
    /// subclass of a listed goal type gets no bonus here, unlike the subclass match used to qualify
    /// members.
    /// </summary>
    public float GetPriorityChangeByOrchestrator(AIAgent agent, AIGoal goal)
    {
        if (!goalTypeToFamilyOrchestrationRole.TryGetValue(goal.GetType(), out FamilyAIOrchestratorRoles familyAIOrchestratorRoles))
            return 0;
        // Once the first lookup succeeds, this one always finds the role, because both tables are
        // filled together in GenerateRoles.
        if (!organizationOrchestrationRoleData.TryGetValue(familyAIOrchestratorRoles, out FamilyOrchestrationRoleData orchestrationRoleData))
            return 0;
        
        return orchestrationRoleData.assignedMembers.Contains(agent) ? 200 : 0;
    }
    
    /// <summary>
    /// Same test as GetPriorityChangeByOrchestrator, answered as a flag instead of the bonus
    /// amount.
    /// </summary>
    public bool HasGoalBonusByOrchestrator(AIAgent agent, AIGoal goal)
    {
        if (!goalTypeToFamilyOrchestrationRole.TryGetValue(goal.GetType(), out FamilyAIOrchestratorRoles familyAiOrchestratorRoles))
            return false;
        if (!organizationOrchestrationRoleData.TryGetValue(familyAiOrchestratorRoles, out FamilyOrchestrationRoleData orchestrationRoleData))
            return false;
        
        return orchestrationRoleData.assignedMembers.Contains(agent);
    }

    /// <summary>
    /// Membership is checked through the NPC's AIAgent, which is what assignedMembers stores.
    /// </summary>
    public bool IsOrchestratorRole(ActiveNPC activeNpc, FamilyAIOrchestratorRoles role)
    {
        if (!organizationOrchestrationRoleData.TryGetValue(role, out FamilyOrchestrationRoleData orchestrationRoleData))
            return false;

        return orchestrationRoleData.assignedMembers.Contains(activeNpc.AIAgent);
    }

    /// <summary>
    /// True when at least one member currently holds the role; false for any role not in the table.
    /// </summary>
    public bool HasRoleAssigned(FamilyAIOrchestratorRoles role)
    {
        if (!organizationOrchestrationRoleData.TryGetValue(role, out FamilyOrchestrationRoleData orchestrationRoleData))
            return false;
        
        return orchestrationRoleData.assignedMembers.Count > 0;
    }

    /// <summary>
    /// Builds a new list on each call, in the dictionary's enumeration order. The list is empty
    /// when the NPC holds no role.
    /// </summary>
    public List<FamilyAIOrchestratorRoles> GetOrchestrationRoles(ActiveNPC activeNpc)
    {
        List<FamilyAIOrchestratorRoles> roleList = new List<FamilyAIOrchestratorRoles>();
        foreach (var kv in organizationOrchestrationRoleData)
        {
            if (kv.Value.assignedMembers.Contains(activeNpc.AIAgent))
            {
                roleList.Add(kv.Key);
            }
        }

        return roleList;
    }

    /// <summary>
    /// The parameters are ignored; every hour tick rebuilds all roles from scratch.
    /// </summary>
    private void OnHourTick(uint hour, uint deltaHours)
    {
        TryRedistributeRoles();
    }

    /// <summary>
    /// Example: Farmer requires GPlantCrops, GTreatCrops and GHarvestCrops, so a member with only
    /// planting and harvesting goals fails on GTreatCrops. A goal derived from a required type also
    /// satisfies it. nonRequiredGoalTypes are not checked here.
    /// </summary>
    private bool MatchGoalRequirements(HashSet<System.Type> goalSet, FamilyOrchestrationRoleData orchestrationRoleData)
    {
        // A role with no required goals accepts any goal set, including an empty one.
        if (orchestrationRoleData.requiredGoalTypes.Count == 0)
        {
            return true;
        }

        foreach (var requiredGoalType in orchestrationRoleData.requiredGoalTypes)
        {
            bool isSubclassFound = false;
            foreach (var goal in goalSet)
            {
                if (requiredGoalType.IsAssignableFrom(goal))
                {
                    isSubclassFound = true;
                    break;
                }
            }

            if (!isSubclassFound)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Any bit shared between the mask and the member's work group value admits the member; a work
    /// group value of 0 never matches.
    /// </summary>
    private bool MatchWorkGroupRequirement(ActiveNPC activeMember, FamilyOrchestrationRoleData roleValue)
    {
        return (roleValue.allowedWorkGroupMask & (int)activeMember.GetAssignedWorkGroupName()) != 0;
    }
    
    /// <summary>
    /// Same bit test with the prioritized mask; a match only sets the prioritizedWorkGroup sort
    /// key.
    /// </summary>
    private bool MatchPrioritizedWorkGroupRequirement(ActiveNPC activeMember, FamilyOrchestrationRoleData roleValue)
    {
        return (roleValue.prioritizedWorkGroupMask & (int)activeMember.GetAssignedWorkGroupName()) != 0;
    }

    /// <summary>
    /// Fainted agents and agents shutting down are left out of the candidate list, so they lose
    /// every role at the next redistribution.
    /// </summary>
    private bool CanHaveRole(AIAgent agent)
    {
        return agent.isFainted == false && !agent.IsShuttingDown();
    }
    
    /// <summary>
    /// Rebuilds every assignment. It first captures each eligible member's goals, sickness and
    /// previous role, then clears all roles and fills them layer by layer. In each layer, roles
    /// pick in rolePriorityList order, each taking the best-ranked matching member who holds no
    /// role yet. If every matching member already holds a role, one of them takes this role as an
    /// extra.
    /// </summary>
    private void TryRedistributeRoles()
    {
        //Ruling organizations won't have roles
        if (organization.IsRulingOrganization()) return;
        
        // Layer k holds the roles that still want a (k+1)-th member. Example: with Housechef at 3
        // and every other role at 1, layer 0 holds all roles and layers 1 and 2 hold only
        // Housechef. Every role therefore gets its first member before Housechef gets a second.
        List<List<FamilyOrchestrationRoleData>> roleCandidateLayers = new List<List<FamilyOrchestrationRoleData>>();

        foreach (var role in rolePriorityList)
        {
            // Recomputed on every pass, so Housechef's count follows the current member count.
            role.EvaluateMaxRoleAssignee(organization);
            
            int maxAssignees = role.maxRoleAssignee;

            // Grows the layer list to the largest maxRoleAssignee seen so far.
            for (int index = roleCandidateLayers.Count; index < maxAssignees; index++)
            {
                roleCandidateLayers.Add(new List<FamilyOrchestrationRoleData>());
            }

            for (int index = 0; index < maxAssignees; index++)
            {
                roleCandidateLayers[index].Add(role);
            }
        }

        List<AssignableMemberData> candidates = new List<AssignableMemberData>();
        foreach (var npc in organization.GetActiveMembers())
        {
            if (CanHaveRole(npc.AIAgent))
            {
                var agentGoalSet = new HashSet<Type>();
                // Goal types from both sources are merged, and duplicates collapse in the set.
                foreach (var ownedGoal in npc.GetExternallyOwnedGoals())
                {
                    agentGoalSet.Add(ownedGoal.GetType());
                }
                foreach (var goal in npc.AIAgent.availableGoals)
                {
                    agentGoalSet.Add(goal.Value.GetType());
                }

                bool isSick = npc.ShouldRestToHeal();

                FamilyAIOrchestratorRoles lastRole = FamilyAIOrchestratorRoles.Undefined;
                // Must run before the clear below; clearing first would leave every lastRole at
                // Undefined, and the stay key would never apply.
                foreach (var kv in organizationOrchestrationRoleData)
                {
                    if (kv.Value.assignedMembers.Contains(npc.AIAgent))
                    {
                        lastRole = kv.Key;
                        break;
                    }
                }
                
                candidates.Add(
                    new AssignableMemberData
                    {
                        member = npc,
                        goalSet = agentGoalSet,
                        lastRole = lastRole,
                        isSick = isSick ? 1 : 0
                    }
                );
            }
        }

        // Runs only after every snapshot above has been taken.
        foreach (var kv in organizationOrchestrationRoleData)
        {
            kv.Value.assignedMembers.Clear();
        }
        // assignedMembers tracks members given any role in this pass; npcAssignedRoles lists each
        // such member's roles in the order they were given.
        HashSet<ActiveNPC> assignedMembers = new HashSet<ActiveNPC>();
        Dictionary<ActiveNPC, List<FamilyAIOrchestratorRoles>> npcAssignedRoles = new Dictionary<ActiveNPC, List<FamilyAIOrchestratorRoles>>();

        foreach (var roleCandidateLayer in roleCandidateLayers)
        {
            foreach (var familyOrchestrationRoleData in roleCandidateLayer)
            {
                List<ActiveNPC> candidateMemberList = new List<ActiveNPC>();
                List<RoleSortData> roleSortDataList = new List<RoleSortData>();
                foreach (var candidate in candidates)
                {
                    if (MatchWorkGroupRequirement(candidate.member, familyOrchestrationRoleData) && MatchGoalRequirements(candidate.goalSet, familyOrchestrationRoleData))
                    {
                        //If this role has teenage block, ignore this candidate if its an Teenager
                        if(familyOrchestrationRoleData.teenagerPriority == TeenagerPriority.Block && candidate.member.baseNPC.ageGroup == NPCAgeGroup.Young) 
                            continue;
                        
                        // Added even when already assigned, so the fallback below can choose among
                        // busy members; only unassigned members reach the sort list.
                        candidateMemberList.Add(candidate.member);
                        if (assignedMembers.Contains(candidate.member)) continue;
                
                        // 1 when the member's current goal is one of this role's goal types.
                        int currentGoalMatch = 0;
                        if (candidate.member.AIAgent.currentGoal != null)
                        {
                            var currentGoalType = candidate.member.AIAgent.currentGoal.GetType();
                            // Exact type match, unlike the subclass test used by
                            // MatchGoalRequirements.
                            if (familyOrchestrationRoleData.requiredGoalTypes.Contains(currentGoalType) ||
                                familyOrchestrationRoleData.nonRequiredGoalTypes.Contains(currentGoalType))
                            {
                                currentGoalMatch = 1;
                            }
                        }

                        var prioritizedWorkGroup = MatchPrioritizedWorkGroupRequirement(candidate.member, familyOrchestrationRoleData);
                    
                        roleSortDataList.Add(new RoleSortData
                        {
                            npc = candidate.member,
                            stay = candidate.lastRole == familyOrchestrationRoleData.roleName ? 1 : 0,
                            currentGoalMatch = currentGoalMatch,
                            isTeenPrioritized = (familyOrchestrationRoleData.teenagerPriority == TeenagerPriority.Prioritize && candidate.member.ageGroup == NPCAgeGroup.Young) ? 1 : 0,
                            prioritizedWorkGroup = prioritizedWorkGroup ? 1 : 0,
                            isSick = candidate.isSick
                        });
                    }
                }

                // Orders by each key in turn, higher value first: current goal matches the role,
                // then isSick (lower first), then prioritized work group, then teen priority, then stay in the
                // last role. Healthy members rank ahead of sick ones on equal goal match.
                // Reordering the keys changes who wins ties across the whole family.
                roleSortDataList.Sort((itemA, itemB) =>
                    itemA.currentGoalMatch == itemB.currentGoalMatch ? (
                        itemA.isSick == itemB.isSick ? (
                            itemA.prioritizedWorkGroup == itemB.prioritizedWorkGroup ? (
                                itemA.isTeenPrioritized == itemB.isTeenPrioritized ) ? itemB.stay - itemA.stay : itemB.isTeenPrioritized - itemA.isTeenPrioritized : itemB.prioritizedWorkGroup - itemA.prioritizedWorkGroup
                        ) : itemA.isSick - itemB.isSick
                    ) : itemB.currentGoalMatch - itemA.currentGoalMatch
                );

                //Assign the highest priority goal member to the role!
                if (roleSortDataList.Count > 0)
                {
                    // The first entry after the sort wins. It held no role yet, so adding it to
                    // npcAssignedRoles cannot hit an existing key.
                    ActiveNPC member = roleSortDataList[0].npc;

                    familyOrchestrationRoleData.assignedMembers.Add(member.AIAgent);
                    assignedMembers.Add(member);
                    npcAssignedRoles.Add(member, new List<FamilyAIOrchestratorRoles>{familyOrchestrationRoleData.roleName});
                }
                else if (candidateMemberList.Count > 0)
                {
                    // Reached only when every matching member already holds a role, so each has an
                    // entry in npcAssignedRoles. Picks the member whose least important held role
                    // has the largest index, and on an equal index the one holding more roles. A
                    // later candidate replaces an earlier one only when strictly better.
                    ActiveNPC highestPriorityMember = null;
                    int worstRoleOrder = int.MinValue;
                    int assignedRoleCount = int.MinValue;
                    
                    for(int memberIndex = 0; memberIndex < candidateMemberList.Count; memberIndex++)
                    {
                        ActiveNPC candidateMember = candidateMemberList[memberIndex];
                        // Skips members who already hold this role from an earlier layer.
                        if (npcAssignedRoles[candidateMember].Contains(familyOrchestrationRoleData.roleName)) continue;

                        var priorityIndex = GetWorstRoleValue(npcAssignedRoles[candidateMember]);
                        var roleCount = npcAssignedRoles[candidateMember].Count;

                        // Example: member A holds roles at indices 1 and 5 and member B holds
                        // index 3. A's worst is 5, which beats 3, so A gets the extra role.
                        if (priorityIndex > worstRoleOrder || priorityIndex == worstRoleOrder && roleCount > assignedRoleCount)
                        {
                            highestPriorityMember = candidateMember;
                            worstRoleOrder = priorityIndex;
                            assignedRoleCount = roleCount;
                        }
                    }

                    // Stays null when every matching member already holds this role; the role then
                    // gets no member in this layer.
                    if (highestPriorityMember != null)
                    {
                        familyOrchestrationRoleData.assignedMembers.Add(highestPriorityMember.AIAgent);
                        // The member is already in assignedMembers, so only its role list grows.
                        npcAssignedRoles[highestPriorityMember].Add(familyOrchestrationRoleData.roleName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the largest rank index among the roles, which is the member's lowest-priority role.
    /// It expects a non-empty list, which holds because each list is created with one role.
    /// </summary>
    private int GetWorstRoleValue(List<FamilyAIOrchestratorRoles> familyAIOrchestratorRolesList)
    {
        var highestPriority = roleToIndexValue[familyAIOrchestratorRolesList[0]];
        
        for (int i = 1; i < familyAIOrchestratorRolesList.Count; i++)
        {
            var priorityIndex = roleToIndexValue[familyAIOrchestratorRolesList[i]];
            if (priorityIndex > highestPriority) highestPriority = priorityIndex;
        }

        return highestPriority;
    }
    
    
    /// <summary>
    /// The NPC argument is ignored; any member being added, removed, fainting or recovering
    /// triggers a full redistribution.
    /// </summary>
    private void OnActiveNPChanged(ActiveNPC npc)
    {
        TryRedistributeRoles();
    }
    
    /// <summary>
    /// Work group changes alter the mask matches, so all roles are rebuilt.
    /// </summary>
    private void OnWorkGroupRedistributed()
    {
        TryRedistributeRoles();
    }
}
