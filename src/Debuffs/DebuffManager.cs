/*
 * Tracks which health-condition debuffs each kind of agent can receive or deal, and rolls the
 * chances to apply them. It also mirrors monitored debuffs into UI counters for the settlement,
 * for player-run organizations and for their NPCs. Awake creates an empty lookup set for every
 * enum value, and AfterLoadingFinished fills those sets from NPC and animal data. It then replays
 * the debuffs that already exist and subscribes to add, remove and ownership events, so the
 * counters stay in step. Combat, injury, fracture, labor, sickness and spread paths shuffle their
 * candidates and pass them to TryApplyHealthConditionDebuff, which rolls and may chain a triggered
 * condition. Only the plague timestamp is saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

///<summary>
/// Handles application and removal of sicknesses to Active NPCs.
/// </summary>
namespace Debuffs
{
    /// <summary>
    /// Scene component reached through the static instance. It holds no per-agent state, only
    /// lookup tables and the plague timestamp. It depends on the UIManager, NPCManager,
    /// AnimalManager, PlayerManager, GameManager and AIManager singletons.
    /// </summary>
    public class DebuffManager : MonoBehaviour, ISerializable
    {
        [FormerlySerializedAs("sicknessSpreadData")]
        public HealthConditionSpreadData healthConditionSpreadData;
        
        /// <summary>
        /// Awake assigns a new DebuffFactory here, so any value set in the inspector is replaced.
        /// Every definition lookup and every debuff creation goes through this factory.
        /// </summary>
        public DebuffFactory debuffFactory;
        /// <summary>
        /// Set in Awake, so a later Awake on another instance overwrites it.
        /// </summary>
        public static DebuffManager instance;
        
        /// <summary>
        /// For each health condition type, the NPC debuff types that can be received or dealt.
        /// Awake creates a key for every enum value, and AfterLoadingFinished fills in the values.
        /// </summary>
        Dictionary<HealthConditionType, HashSet<AgentHealthConditionDebuffType>> npcReceivableHealthConditionTypeToConditionDict = new();
        Dictionary<HealthConditionType, HashSet<AgentHealthConditionDebuffType>> npcDealtHealthConditionTypeToConditionDict = new();
        
        /// <summary>
        /// The same tables keyed first by animal name, so each animal kind has its own receivable
        /// and dealt sets.
        /// </summary>
        Dictionary<AnimalName, Dictionary<HealthConditionType, HashSet<AgentHealthConditionDebuffType>>> animalReceivableHealthConditionTypeToConditionDict = new();
        Dictionary<AnimalName, Dictionary<HealthConditionType, HashSet<AgentHealthConditionDebuffType>>> animalDealtHealthConditionTypeToConditionDict = new();

        /// <summary>
        /// Maps each labor category to the NPC health conditions that can develop while working in
        /// it. It is built from the category flags of each receivable definition.
        /// </summary>
        Dictionary<ActivityLaborCategory, HashSet<AgentHealthConditionDebuffType>> npcLaborCategoryToHealthConditionDict = new();

        /// <summary>
        /// World time after which the next plague may start. It stays zero until InitNewGameData or
        /// a load sets it, so before then any positive world time passes the plague check.
        /// </summary>
        uint nextPlagueTimestamp = 0;

        
        void Awake()
        {
            instance = this;
            debuffFactory = new DebuffFactory();

            // The status monitor is initialised only when UIManager already exists at this point;
            // otherwise the call is skipped.
            if (UIManager.instance != null)
            {
                UIManager.instance.InitializeStatusMonitor();
            }
            
            // Every enum value gets an empty set up front. Later indexing by any condition type,
            // animal or labor category then never hits a missing key, even when no definition uses
            // that value.
            foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
            {
                animalReceivableHealthConditionTypeToConditionDict.Add(animalName, new Dictionary<HealthConditionType, HashSet<AgentHealthConditionDebuffType>>());
                animalDealtHealthConditionTypeToConditionDict.Add(animalName, new Dictionary<HealthConditionType, HashSet<AgentHealthConditionDebuffType>>());
                
            }
            
            foreach (HealthConditionType healthConditionType in Enum.GetValues(typeof(HealthConditionType)))
            {
                npcReceivableHealthConditionTypeToConditionDict.Add(healthConditionType, new HashSet<AgentHealthConditionDebuffType>());
                npcDealtHealthConditionTypeToConditionDict.Add(healthConditionType, new HashSet<AgentHealthConditionDebuffType>());
                
                foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
                {
                    animalReceivableHealthConditionTypeToConditionDict[animalName].Add(healthConditionType, new HashSet<AgentHealthConditionDebuffType>());
                    animalDealtHealthConditionTypeToConditionDict[animalName].Add(healthConditionType, new HashSet<AgentHealthConditionDebuffType>());
                }
            }

            foreach (ActivityLaborCategory activityLaborCategory in Enum.GetValues(typeof(ActivityLaborCategory)))
            {
                npcLaborCategoryToHealthConditionDict.Add(activityLaborCategory, new HashSet<AgentHealthConditionDebuffType>());
            }
        }


        /// <summary>
        /// Only the plague timestamp is written. The lookup tables are rebuilt from data assets
        /// after loading instead of being saved.
        /// </summary>
        public ISerializableItem Serialize()
        {
            return new DebuffManagerSaveData
            {
                nextPlagueTimestamp = this.nextPlagueTimestamp,
            };
        }

        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            // The cast throws InvalidCastException if given any other save item type.
            DebuffManagerSaveData savedData = (DebuffManagerSaveData) saveData;
            nextPlagueTimestamp = savedData.nextPlagueTimestamp;
            
            yield break;
        }

        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            yield break;
        }

        /// <summary>
        /// Runs after loading because it reads NPCManager and AnimalManager data. It fills the
        /// tables first, then registers existing debuffs and subscribes to future changes. Adding
        /// into HashSets means a type listed twice is kept once.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            foreach (HealthConditionDebuffDefinition healthConditionDebuffDefinition in NPCManager.instance.npcData.receivableHealthConditionDebuffs)
            {
                npcReceivableHealthConditionTypeToConditionDict[healthConditionDebuffDefinition.healthConditionType].Add(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType);
                // developsInActivityLaborCategories is treated as a bit mask. Each category whose
                // bits overlap it gets the debuff, so a definition flagged with two categories
                // lands in both sets, and a zero-valued category never matches.
                foreach (ActivityLaborCategory activityLaborCategory in Enum.GetValues(typeof(ActivityLaborCategory)))
                {
                    if ((healthConditionDebuffDefinition.developsInActivityLaborCategories & activityLaborCategory) != 0)
                        npcLaborCategoryToHealthConditionDict[activityLaborCategory].Add(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType);
                }
            }
            
            foreach (HealthConditionDebuffDefinition healthConditionDebuffDefinition in NPCManager.instance.npcData.damageDealtHealthConditionDebuffs)
            {
                npcDealtHealthConditionTypeToConditionDict[healthConditionDebuffDefinition.healthConditionType].Add(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType);
            }
            
            // Animal tables are filled per animal kind from that kind's asset, with no labor
            // mapping.
            foreach (AnimalName animalName in Enum.GetValues(typeof(AnimalName)))
            {
                AnimalAsset animalAsset = AnimalManager.instance.GetAnimalAsset(animalName);
                foreach (HealthConditionDebuffDefinition healthConditionDebuffDefinition in animalAsset.receivableHealthConditionDebuffs)
                {
                    animalReceivableHealthConditionTypeToConditionDict[animalName][healthConditionDebuffDefinition.healthConditionType].Add(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType);
                }

                foreach (HealthConditionDebuffDefinition healthConditionDebuffDefinition in animalAsset.damageDealtHealthConditionDebuffs)
                {
                    animalDealtHealthConditionTypeToConditionDict[animalName][healthConditionDebuffDefinition.healthConditionType].Add(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType);
                }
            }
            
            // Registration needs the filled tables and runs settlement first, then organizations
            // together with their members.
            InitializeSettlementDebuffRegistration();
            InitializeAllOrganizationsAndNPCsDebuffRegistration();
            
            yield return 0;
        }
        
        void InitializeSettlementDebuffRegistration()
        {
            // Replays every debuff type the settlement already has as an add, then listens for
            // later adds and removes so the UI counters track it.
            foreach (KeyValuePair<SettlementDebuffType,List<Debuff<SettlementDebuffType>>> settlementDebuffSet in PlayerManager.instance.settlementDebuffModule.GetDebuffDict())
            {
                TryRegisterMonitoredDebuff(debuffFactory.GetSettlementDebuffDefinition(settlementDebuffSet.Key), PlayerManager.instance.settlementDebuffModule.GetOWnerTarget());
            }
            
            PlayerManager.instance.settlementDebuffModule.onDebuffTypeAdded.AddListener(OnSettlementDebuffAdded);
            PlayerManager.instance.settlementDebuffModule.onDebuffTypeRemoved.AddListener(OnSettlementDebuffRemoved);
        }

        void OnSettlementDebuffAdded(IDebuffModuleOwner<SettlementDebuffType> target, SettlementDebuffType debuff)
        {
            TryRegisterMonitoredDebuff(debuffFactory.GetSettlementDebuffDefinition(debuff), target);
        }

        void OnSettlementDebuffRemoved(IDebuffModuleOwner<SettlementDebuffType> target, SettlementDebuffType debuff)
        {
            TryUnregisterMonitoredDebuff(debuffFactory.GetSettlementDebuffDefinition(debuff), target);
        }
        
        void InitializeAllOrganizationsAndNPCsDebuffRegistration()
        {
            // Existing organizations are registered before the listeners are attached. After that,
            // the member, organization and owner-change events keep registration current.
            foreach (ActiveOrganization organization in NPCManager.instance.activeOrganizationDB.GetAllItems())
            {
                TryRegisterAddedOrganization(organization);
            }
            
            NPCManager.instance.OnActiveOrganizationMemberAdded.AddListener(TryRegisterAddedNPC);
            NPCManager.instance.OnActiveOrganizationMemberRemoved.AddListener(TryUnregisterRemovedNPC);
            NPCManager.instance.OnActiveOrganizationAdded.AddListener(TryRegisterAddedOrganization);
            NPCManager.instance.OnActiveOrganizationRemoved.AddListener(TryUnregisterRemovedOrganization);
            NPCManager.instance.OnActiveOrganizationOwnerChanged.AddListener(OnActiveOrganizationOwnerChanged);
        }

        void TryRegisterAddedOrganization(ActiveOrganization activeOrganization)
        {
            // Organizations the player neither controls nor owns are ignored, so their debuffs and
            // members never reach the UI counters.
            if (!activeOrganization.IsControlledOrOwnedByPlayer())
                return;
            
            RegisterOrganization(activeOrganization);
        }
        
        void RegisterOrganization(ActiveOrganization activeOrganization)
        {
            // Listeners are attached before existing debuffs are replayed, and every active member
            // is registered as well. UnregisterOrganization undoes each of these steps.
            activeOrganization.debuffModule.onDebuffTypeAdded.AddListener(OnOrganizationDebuffAdded);
            activeOrganization.debuffModule.onDebuffTypeRemoved.AddListener(OnOrganizationDebuffRemoved);
            RegisterOrganizationDebuffsFromOrganization(activeOrganization);

            foreach (ActiveNPC member in activeOrganization.GetActiveMembers())
            {
                RegisterNPC(activeOrganization, member);
            }
        }

        void TryUnregisterRemovedOrganization(ActiveOrganization activeOrganization)
        {
            if (!activeOrganization.IsControlledOrOwnedByPlayer())
                return;
            
            UnregisterOrganization(activeOrganization);
        }

        void UnregisterOrganization(ActiveOrganization activeOrganization)
        {
            // Listeners are removed first. The organization's current debuffs are then replayed as
            // removals, so the counters added at registration are taken back.
            activeOrganization.debuffModule.onDebuffTypeAdded.RemoveListener(OnOrganizationDebuffAdded);
            activeOrganization.debuffModule.onDebuffTypeRemoved.RemoveListener(OnOrganizationDebuffRemoved);
            UnregisterOrganizationDebuffsFromOrganization(activeOrganization);

            foreach (ActiveNPC member in activeOrganization.GetActiveMembers())
            {
                UnregisterNPC(activeOrganization, member);
            }
        }
        
        void OnOrganizationDebuffAdded(IDebuffModuleOwner<FamilyDebuffType> target, FamilyDebuffType debuff)
        {
            TryRegisterMonitoredDebuff(debuffFactory.GetOrganizationDebuffDefinition(debuff), target);
        }

        void OnOrganizationDebuffRemoved(IDebuffModuleOwner<FamilyDebuffType> target, FamilyDebuffType debuff)
        {
            TryUnregisterMonitoredDebuff(debuffFactory.GetOrganizationDebuffDefinition(debuff), target);
        }

        void RegisterOrganizationDebuffsFromOrganization(ActiveOrganization activeOrganization)
        {
            foreach (KeyValuePair<FamilyDebuffType,List<Debuff<FamilyDebuffType>>> debuff in activeOrganization.debuffModule.GetDebuffDict())
            {
                OnOrganizationDebuffAdded(activeOrganization, debuff.Key);
            }
        }
        
        void UnregisterOrganizationDebuffsFromOrganization(ActiveOrganization activeOrganization)
        {
            foreach (KeyValuePair<FamilyDebuffType,List<Debuff<FamilyDebuffType>>> debuff in activeOrganization.debuffModule.GetDebuffDict())
            {
                OnOrganizationDebuffRemoved(activeOrganization, debuff.Key);
            }
        }

        void OnActiveOrganizationOwnerChanged(ActiveOrganization activeOrganization, OrganizationOwner ownerBefore, OrganizationOwner ownerNow)
        {
            // Only a move into or out of Settlement ownership matters, and it calls
            // RegisterOrganization or UnregisterOrganization directly. Moves between other owners
            // do nothing.
            if (ownerBefore != OrganizationOwner.Settlement && ownerNow == OrganizationOwner.Settlement)
            {
                RegisterOrganization(activeOrganization);    
            }

            if (ownerBefore == OrganizationOwner.Settlement && ownerNow != OrganizationOwner.Settlement)
            {
                UnregisterOrganization(activeOrganization);    
            }
        }

        public void TryRegisterAddedNPC(ActiveOrganization activeOrganization, ActiveNPC activeNpc)
        {
            // A null organization is ignored, as is one the player neither controls nor owns.
            if (activeOrganization == null)
                return;
            
            if (!activeOrganization.IsControlledOrOwnedByPlayer())
                return;

            RegisterNPC(activeOrganization, activeNpc);
        }

        public void RegisterNPC(ActiveOrganization activeOrganization, ActiveNPC activeNpc)
        {
            // Hooks both the general debuff module and the health-condition module of the member's
            // WorldNPC, then replays the debuffs it already has as adds.
            WorldNPC member = activeNpc.worldNPC;
            member.debuffModule.onDebuffTypeAdded.AddListener(OnAgentDebuffAdded);
            member.debuffModule.onDebuffTypeRemoved.AddListener(OnAgentDebuffRemoved);

            member.healthConditionDebuffModule.onDebuffTypeAdded.AddListener(OnAgentHealthConditionDebuffAdded);
            member.healthConditionDebuffModule.onDebuffTypeRemoved.AddListener(OnAgentHealthConditionDebuffRemoved);

            RegisterAgentDebuffsFromNPC(member);
            RegisterAgentHealthConditionDebuffsFromNPC(member);
        }

        void TryUnregisterRemovedNPC(ActiveOrganization activeOrganization, ActiveNPC activeNpc)
        {
            if (activeOrganization == null)
                return;
            
            if (!activeOrganization.IsControlledOrOwnedByPlayer())
                return;

            UnregisterNPC(activeOrganization, activeNpc);
        }

        void UnregisterNPC(ActiveOrganization activeOrganization, ActiveNPC activeNpc)
        {
            // Mirror of RegisterNPC: unhooks both modules, then replays the current debuffs as
            // removals.
            WorldNPC member = activeNpc.worldNPC;
            member.debuffModule.onDebuffTypeAdded.RemoveListener(OnAgentDebuffAdded);
            member.debuffModule.onDebuffTypeRemoved.RemoveListener(OnAgentDebuffRemoved);

            member.healthConditionDebuffModule.onDebuffTypeAdded.RemoveListener(OnAgentHealthConditionDebuffAdded);
            member.healthConditionDebuffModule.onDebuffTypeRemoved.RemoveListener(OnAgentHealthConditionDebuffRemoved);

            DeregisterAgentDebuffsFromNPC(member);
            DeregisterAgentHealthConditionDebuffsFromNPC(member);
        }
        
        void RegisterAgentDebuffsFromNPC(WorldNPC npc)
        {
            // Calls the add handler directly with the NPC, so existing debuffs follow the same
            // path as newly added ones.
            foreach (KeyValuePair<AgentDebuffType,List<Debuff<AgentDebuffType>>> debuff in npc.debuffModule.GetDebuffDict())
            {
                OnAgentDebuffAdded(npc, debuff.Key);
            }
        }
        
        void DeregisterAgentDebuffsFromNPC(WorldNPC npc)
        {
            foreach (KeyValuePair<AgentDebuffType,List<Debuff<AgentDebuffType>>> debuff in npc.debuffModule.GetDebuffDict())
            {
                OnAgentDebuffRemoved(npc, debuff.Key);
            }
        }
        
        void RegisterAgentHealthConditionDebuffsFromNPC(WorldNPC npc)
        {
            foreach (KeyValuePair<AgentHealthConditionDebuffType,List<Debuff<AgentHealthConditionDebuffType>>> debuff in npc.healthConditionDebuffModule.GetDebuffDict())
            {
                OnAgentHealthConditionDebuffAdded(npc, debuff.Key);
            }
        }
        
        void DeregisterAgentHealthConditionDebuffsFromNPC(WorldNPC npc)
        {
            foreach (KeyValuePair<AgentHealthConditionDebuffType,List<Debuff<AgentHealthConditionDebuffType>>> debuff in npc.healthConditionDebuffModule.GetDebuffDict())
            {
                OnAgentHealthConditionDebuffRemoved(npc, debuff.Key);
            }
        }

        void OnAgentDebuffAdded(IDebuffModuleOwner<AgentDebuffType> target, AgentDebuffType debuff)
        {
            // Each handler maps the enum value to its definition through the factory and passes it
            // on with the owning target. Add and remove handlers differ only in which counter call
            // follows.
            TryRegisterMonitoredDebuff(debuffFactory.GetAgentDebuffDefinition(debuff), target);
        }

        void OnAgentHealthConditionDebuffAdded(IDebuffModuleOwner<AgentHealthConditionDebuffType> target, AgentHealthConditionDebuffType debuff)
        {
            TryRegisterMonitoredDebuff(debuffFactory.GetHealthConditionDebuffDefinition(debuff), target);
        }

        void OnAgentDebuffRemoved(IDebuffModuleOwner<AgentDebuffType> target, AgentDebuffType debuff)
        {
            TryUnregisterMonitoredDebuff(debuffFactory.GetAgentDebuffDefinition(debuff), target);
        }

        void OnAgentHealthConditionDebuffRemoved(IDebuffModuleOwner<AgentHealthConditionDebuffType> target, AgentHealthConditionDebuffType debuff)
        {
            TryUnregisterMonitoredDebuff(debuffFactory.GetHealthConditionDebuffDefinition(debuff), target);
        }

        void TryRegisterMonitoredDebuff<T>(DebuffDefinition debuffDefinition, IDebuffModuleOwner<T> target) where T: Enum
        {
            // Unmonitored definitions stop here, so only monitored ones reach the UI. A null
            // target is counted without a notification target; otherwise the target's notification
            // target is used.
            if (!debuffDefinition.monitored) return;
            if (target == null)
            {
                UIManager.instance.AddDebuffCounterUntargetableTarget(debuffDefinition);
                return;
            }
            UIManager.instance.AddDebuffCounterTarget(debuffDefinition,target.GetNotificationTarget());
            
        }
        
        void TryUnregisterMonitoredDebuff<T>(DebuffDefinition debuffDefinition, IDebuffModuleOwner<T> target) where T: Enum
        {
            // Must stay symmetric with TryRegisterMonitoredDebuff, so that each added counter has
            // a matching removal.
            if (!debuffDefinition.monitored) return;
            if (target == null)
            {
                UIManager.instance.RemoveDebuffCounterUntargetableTarget(debuffDefinition);
                return;
            }
            UIManager.instance.RemoveDebuffCounterTarget(debuffDefinition,target.GetNotificationTarget());
        }
        
        /// <summary>
        /// Inits data for plagues.
        /// </summary>
        public void InitNewGameData()
        {
            UpdateNextPlagueTimestamp();
        }

        public Debuff<T> CreateDebuff<T>(T agentDebuffType) where T: Enum
        {
            // Both methods delegate to the factory; RestoreDebuff rebuilds a debuff from saved
            // data.
            return debuffFactory.CreateDebuff(agentDebuffType);
        }
        
        public Debuff<T> RestoreDebuff<T>(DebuffSaveData debuffSaveData) where T: Enum
        {
            return debuffFactory.RestoreDebuff<T>(debuffSaveData);
        }

        /// <summary>
        /// An owner that is neither a WorldNPC nor a WorldAnimal gets a new empty set, so it can
        /// deal nothing.
        /// </summary>
        HashSet<AgentHealthConditionDebuffType> GetDealtCombatDebuffs(IDebuffModuleOwner<AgentHealthConditionDebuffType> dealer, HealthConditionType typeToCheck)
        {
            switch (dealer)
            {
                case WorldNPC:
                    return npcDealtHealthConditionTypeToConditionDict[typeToCheck];
                case WorldAnimal animal:
                    return animalDealtHealthConditionTypeToConditionDict[animal.animalName][typeToCheck];
                default:
                    return new HashSet<AgentHealthConditionDebuffType>();
            }
        }
        
        /// <summary>
        /// For NPCs and animals this returns the live table set, not a copy, so callers that modify
        /// the result copy it first. Any other owner gets a fresh empty set.
        /// </summary>
        HashSet<AgentHealthConditionDebuffType> GetReceivableDebuffs(IDebuffModuleOwner<AgentHealthConditionDebuffType> receiver, HealthConditionType typesToCheck)
        {
            switch (receiver)
            {
                case WorldNPC:
                    return npcReceivableHealthConditionTypeToConditionDict[typesToCheck];
                case WorldAnimal animal:
                    return animalReceivableHealthConditionTypeToConditionDict[animal.animalName][typesToCheck];
                default:
                    return new HashSet<AgentHealthConditionDebuffType>();
            }
        }

        /// <summary>
        /// Tries adding a random applicable receivable damage-causing sickness to received agent.
        /// </summary>
        public void TryApplyCombatDebuffs(AIAgent receiver, AIAgent dealer, float damage)
        {
            // Both sets are copied because UnionWith and IntersectWith change them in place and
            // would otherwise alter the shared tables.
            HashSet<AgentHealthConditionDebuffType> receivableCombatDebuffs = new HashSet<AgentHealthConditionDebuffType>(GetReceivableDebuffs(receiver.AIAgentType.GetDebuffOwner(), HealthConditionType.Injury));
            HashSet<AgentHealthConditionDebuffType> dealtCombatDebuffs = new HashSet<AgentHealthConditionDebuffType>(GetDealtCombatDebuffs(dealer.AIAgentType.GetDebuffOwner(), HealthConditionType.Injury));
            // Only when damage is strictly above the threshold do fracture conditions join the
            // injury pool on both sides. Example: with a threshold of 20, damage of 20 keeps
            // injuries only, while damage of 21 adds fractures.
            if (damage > AIManager.instance.fightingData.fractureDamageThreshold)
            {
                receivableCombatDebuffs.UnionWith(GetReceivableDebuffs(receiver.AIAgentType.GetDebuffOwner(), HealthConditionType.Fracture));
                dealtCombatDebuffs.UnionWith(GetDealtCombatDebuffs(dealer.AIAgentType.GetDebuffOwner(), HealthConditionType.Fracture));
            }
            // What remains is only the conditions the receiver can get and the dealer can give; an
            // empty intersection means nothing is tried.
            receivableCombatDebuffs.IntersectWith(dealtCombatDebuffs);

            List<AgentHealthConditionDebuffType> intersect = receivableCombatDebuffs.ToList();
            Utils.RandomizeList(intersect);

            // The shuffled list is tried in order with a bonus of 1 and stops at the first
            // condition applied, so a hit adds at most one condition.
            foreach (AgentHealthConditionDebuffType debuff in intersect)
            {
                if (TryApplyHealthConditionDebuff(receiver.AIAgentType.GetDebuffOwner(), debuff, ApplicationType.Trigger, 1f, 0f))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Tries adding instances of a random applicable receivable injury-causing sickness to received agent.
        /// </summary>
        public void TryApplyInjuryDebuffs(IDebuffModuleOwner<AgentHealthConditionDebuffType> receiver, IDebuffModuleOwner<AgentHealthConditionDebuffType> dealer, int amount, float bonus)
        {
            HashSet<AgentHealthConditionDebuffType> receivableCombatDebuffs = new HashSet<AgentHealthConditionDebuffType>(GetReceivableDebuffs(receiver, HealthConditionType.Injury));
            // Only the receivable set is copied, because it alone is modified; the dealt set is
            // only read by IntersectWith.
            HashSet<AgentHealthConditionDebuffType> dealtCombatDebuffs = GetDealtCombatDebuffs(dealer, HealthConditionType.Injury);
            receivableCombatDebuffs.IntersectWith(dealtCombatDebuffs);
            List<AgentHealthConditionDebuffType> intersect = receivableCombatDebuffs.ToList();
            // Each of the amount rounds reshuffles and applies at most one condition, and the
            // break leaves only the inner loop. An amount of 3 can add up to three conditions,
            // possibly of the same type; an amount of zero or less adds none.
            for (int i = 0; i < amount; i++)
            {
                Utils.RandomizeList(intersect);
                foreach (AgentHealthConditionDebuffType debuff in intersect)
                {
                    if (TryApplyHealthConditionDebuff(receiver, debuff, ApplicationType.Trigger, bonus, 0f))
                    {
                        
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tries adding a random applicable receivable fracture-causing sickness to received agent.
        /// </summary>
        public void TryApplyFractureDebuffs(IDebuffModuleOwner<AgentHealthConditionDebuffType> receiver, IDebuffModuleOwner<AgentHealthConditionDebuffType> dealer, float bonus)
        {
            HashSet<AgentHealthConditionDebuffType> receivableCombatDebuffs = new HashSet<AgentHealthConditionDebuffType>(GetReceivableDebuffs(receiver, HealthConditionType.Fracture));
            HashSet<AgentHealthConditionDebuffType> dealtCombatDebuffs = GetDealtCombatDebuffs(dealer, HealthConditionType.Fracture);
            receivableCombatDebuffs.IntersectWith(dealtCombatDebuffs);

            List<AgentHealthConditionDebuffType> intersect = receivableCombatDebuffs.ToList();
            Utils.RandomizeList(intersect);

            // A single shuffled pass that stops at the first condition applied.
            foreach (AgentHealthConditionDebuffType debuff in intersect)
            {
                if (TryApplyHealthConditionDebuff(receiver, debuff, ApplicationType.Trigger, bonus, 0f))
                {
                    return;
                }
            }
        }
        
        public void DebugTryApplyHealthConditionDebuff(IDebuffModuleOwner<AgentHealthConditionDebuffType> receiver, AgentHealthConditionDebuffType debuff)
        {
            // Adds the condition directly, skipping the Sickness module check, the roll and any
            // triggered condition.
            HealthConditionDebuffDefinition healthConditionDebuffDefinition = debuffFactory.GetHealthConditionDebuffDefinition(debuff);
            receiver.GetDebuffModule().AddDebuff(this.CreateDebuff(healthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType));
        }

        bool TryApplyHealthConditionDebuff(IDebuffModuleOwner<AgentHealthConditionDebuffType> receiver, AgentHealthConditionDebuffType debuff, ApplicationType applicationType, float bonus, float hours)
        {
            HealthConditionDebuffDefinition healthConditionDebuffDefinition = debuffFactory.GetHealthConditionDebuffDefinition(debuff);
            // While the Sickness game module is off, sickness-type conditions fail before any
            // roll, so callers move on to their next candidate.
            if (!GameManager.instance.IsGameModuleActive(GameModuleName.Sickness) && healthConditionDebuffDefinition.healthConditionType == HealthConditionType.Sickness)
                return false;
            
            if (RollForApplication(healthConditionDebuffDefinition, applicationType, bonus, hours))
            {
                // Returns true only when the roll passes and AddDebuff reports success.
                if (receiver.GetDebuffModule().AddDebuff(this.CreateDebuff(debuff)))
                {
                    // A triggered follow-up condition is rolled as a Trigger with the same bonus
                    // and hours. Its outcome does not change this method's return value.
                    if (healthConditionDebuffDefinition.triggeredHealthCondition != null)
                    {
                        TryApplyHealthConditionDebuff(receiver, healthConditionDebuffDefinition.triggeredHealthCondition.agentHealthConditionDebuffDebuffType, ApplicationType.Trigger, bonus, hours);
                    }
                    
                    return true;
                }
            }

            return false;
        }

        bool RollForApplication(HealthConditionDebuffDefinition healthConditionDebuffDefinition, ApplicationType applicationType, float bonus, float hours)
        {
            // Each application type maps to one chance value passed to MathUtils.RollChance.
            switch (applicationType)
            {
                case ApplicationType.Trigger:
                    // A trigger chance scales linearly with bonus, so a bonus of 1 gives the
                    // defined probability and a bonus of 2 doubles it.
                    return MathUtils.RollChance(healthConditionDebuffDefinition.probabilityPerTrigger * bonus);
                case ApplicationType.Hour:
                    // The per-hour chance is compounded over the given hours as 1 - (1 - p *
                    // bonus)^hours. Example: p = 0.1, bonus 1 and 2 hours gives 1 - 0.81 = 0.19.
                    // Zero hours gives a chance of 0.
                    return MathUtils.RollChance(1 - Mathf.Pow(1 - (healthConditionDebuffDefinition.probabilityPerHour * bonus), hours));
                // Spread uses the plague-mode probability while the Plagues module is active and
                // the regular spread probability otherwise, scaled by bonus in both cases.
                case ApplicationType.Spread:
                    float spread = 0;
                    if (GameManager.instance.IsGameModuleActive(GameModuleName.Plagues))
                    {
                        spread = healthConditionDebuffDefinition.plagueModeProbabilityToSpread;
                    }
                    else
                    {
                        spread = healthConditionDebuffDefinition.probabilityToSpread;
                    }
                    return MathUtils.RollChance(spread * bonus);
                default:
                    throw new ArgumentOutOfRangeException(nameof(applicationType), applicationType, null);
            }
        }

        /// <summary>
        /// Tries adding a new random sickness to this agent.
        /// </summary>
        public void TryApplyNewSickness(AIAgent receiver, float bonus, int hours)
        {
            // Candidates are the receiver's sickness-type conditions. They are shuffled and rolled
            // per hour with the given bonus until one is applied.
            List<AgentHealthConditionDebuffType> validDebuffs = GetReceivableDebuffs(receiver.AIAgentType.GetDebuffOwner(), HealthConditionType.Sickness).ToList();
            Utils.RandomizeList(validDebuffs);

            foreach (AgentHealthConditionDebuffType debuff in validDebuffs)
            {
                if (TryApplyHealthConditionDebuff(receiver.AIAgentType.GetDebuffOwner(), debuff, ApplicationType.Hour, bonus, hours))
                {
                    return;
                }
            }
        }

        bool HasAnySickness(AIAgent agent)
        {
            // Returns true at the first health condition whose definition is a sickness; an agent
            // with no such condition gets false.
            foreach (KeyValuePair<AgentHealthConditionDebuffType, List<Debuff<AgentHealthConditionDebuffType>>> debuffPair in agent.GetHealthConditionModule().GetDebuffDict())
            {
                if (debuffFactory.GetHealthConditionDebuffDefinition(debuffPair.Key).healthConditionType == HealthConditionType.Sickness)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tries spreading provided debuff from spreader to all valid agents nearby.
        /// </summary>
        public void TrySpread(AIAgent spreader, HealthConditionDebuffDefinition healthDebuffHealthConditionDebuffDefinition, float bonus)
        {
            int radius = healthConditionSpreadData.spreadRadius;
            // Distances are compared squared, so no square root is needed. Example: radius 3 gives
            // 9, so an offset of (2,2,0) with value 8 is tried and (3,1,0) with value 10 is
            // skipped.
            int radiusSqr = radius * radius;
            if (spreader.AIAgentType is ActiveNPC)
            {
                // An NPC spreader reaches only the NPCs returned for its interaction cell. Each
                // one within the radius is rolled with the Spread chance.
                List<ActiveNPC> npcs = NPCManager.instance.GetNPCsInAreaForInteraction(((ActiveNPC)spreader.AIAgentType).GetInteractionCellID());
                Vector3Int pos = spreader.AIAgentType.GetPosInGrid();
                foreach (ActiveNPC npc in npcs)
                {
                    Vector3Int npcPos = npc.GetPosInGrid();
                    int distSqr = (pos - npcPos).sqrMagnitude;
                    if (distSqr > radiusSqr)
                        continue;
                    
                    TryApplyHealthConditionDebuff(npc.worldNPC, healthDebuffHealthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType, ApplicationType.Spread, bonus, 0f);
                }
            }
            else if (spreader.AIAgentType is ActiveAnimal animal)
            {
                // An animal spreader gathers candidates from both the carnivore and herbivore
                // grids at its low-resolution cell, so nearby animals of either kind can be
                // reached.
                Vector3Int animalPos = animal.GetLowResCellID();
                List<ActiveAnimal> animals = new List<ActiveAnimal>(WorldManager.instance.carnivoreGrid.GetTargets(animalPos));
                animals.AddRange(WorldManager.instance.herbivoreGrid.GetTargets(animalPos));

                Vector3Int pos = animal.GetPosInGrid();
                foreach (ActiveAnimal receivingAnimal in animals)
                {
                    Vector3Int receivingAnimalPos = receivingAnimal.GetPosInGrid();
                    int distSqr = (pos - receivingAnimalPos).sqrMagnitude;
                    if (distSqr > radiusSqr)
                        continue;
                    
                    TryApplyHealthConditionDebuff(receivingAnimal.worldAnimal, healthDebuffHealthConditionDebuffDefinition.agentHealthConditionDebuffDebuffType, ApplicationType.Spread, bonus, 0f);
                }
            }
        }

        public void TryApplyLaborDebuffs(AIAgent receiver, float finalTime, ActivityLaborCategory activityLaborCategory)
        {
            // Animals and the None category get nothing.
            if (activityLaborCategory == ActivityLaborCategory.None || receiver.AIAgentType is ActiveAnimal)
                return;

            // The set is copied into a list, so shuffling leaves the table untouched. Work time is
            // converted to hours for the per-hour roll (5400 seconds gives 1.5 hours), and at most
            // one condition is applied.
            List<AgentHealthConditionDebuffType> debuffsToApply = npcLaborCategoryToHealthConditionDict[activityLaborCategory].ToList();
            
            Utils.RandomizeList(debuffsToApply);
            float hours = finalTime / 3600f; // seconds to hours

            foreach (AgentHealthConditionDebuffType debuffToApply in debuffsToApply)
            {
                if (TryApplyHealthConditionDebuff(receiver.AIAgentType.GetDebuffOwner(), debuffToApply, ApplicationType.Hour, 1f, hours))
                {
                    return;
                }
            }
        }
        
        public uint GetDebuffLengthInMinutes<T>(T debuffName)
        {
            return debuffFactory.GetDebuffLengthInMinutes(debuffName);
        }
        
        /// <summary>
        /// Tries to apply a plague type sickness spreading to all members of a given organization.
        /// Does not apply anything if the plague is too soon from last one.
        /// </summary>
        /// <param name="worldOrganization">Organization or spawning family to spawn plague onto.</param>
        public void TryApplyDiseaseToSpawningFamily(WorldOrganization worldOrganization)
        {
            // Nothing happens unless the Plagues module is active and world time has passed the
            // stored timestamp.
            if (!GameManager.instance.IsGameModuleActive(GameModuleName.Plagues))
            {
                return;
            }

            if (GameManager.instance.GetWorldTime() > nextPlagueTimestamp)
            {
                // Every member gets the BlackDeath condition directly, with no roll, and the
                // timestamp is then pushed forward.
                foreach (WorldNPC member in worldOrganization.GetMembers())
                {
                    ((IDebuffModuleOwner<AgentHealthConditionDebuffType>)member).GetDebuffModule().AddDebuff(this.CreateDebuff(AgentHealthConditionDebuffType.BlackDeath));
                }
                
                UpdateNextPlagueTimestamp();
            }
            
        }
        
        public void UpdateNextPlagueTimestamp()
        {
            // The configured minute range is multiplied by 60, and a random integer from it is
            // added to the current world time. The int overload of Random.Range excludes the upper
            // bound, so a range of 10 to 20 adds 600 through 1199.
            Vector2Int time = healthConditionSpreadData.minMaxRandomTimeBetweenPlagueEvent.durationMinutes;
            nextPlagueTimestamp = GameManager.instance.GetWorldTime() + (uint)Random.Range(time.x * 60, time.y * 60);
        }

        /// <summary>
        /// Selects the chance formula in RollForApplication: a one-off trigger, a chance compounded
        /// per hour, or spread from another agent.
        /// </summary>
        enum ApplicationType
        {
            Trigger,
            Hour,
            Spread,
        }
    }
}
