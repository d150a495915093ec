/*
 * Keeps the world-level state of one organization: its members, animals and work groups, its
 * relationships with other organizations, and its wealth, quests, deliveries, marriage offers and
 * noble visits. Identity values such as name, type and profession are read through the linked
 * BaseOrganization, and an optional ActiveOrganization mirrors members and animals that are
 * present on the map. Loading is split into three steps: LoadSaveData restores plain values,
 * BindSaveData resolves saved IDs through the manager databases, and AfterLoadingFinished builds
 * any missing work groups, redistributes members and subscribes to game ticks that OnDestroyDBItem
 * unsubscribes again. Adding, removing or resizing members and groups funnels into
 * RedistributeMembersIntoWorkGroups, which ranks every candidate placement and assigns each member
 * once; clergy use a separate path with fixed posts. Minute, morning and market updates drive
 * noble hosting visits, quests, donations, royal influence and the wealth class.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class WorldOrganization : ISerializable, IDBItem
{
    #region WorkGroups
    /// <summary>
    /// One candidate pairing of a member with a work group. The ranking fields hold 0 or 1, or
    /// small levels, so the sort comparator can subtract them directly to get a descending order.
    /// </summary>
    private struct WorkGroupMemberSortItem {
        public WorldNPC npc;
        public WorkGroup WorkGroup;
        public int professionLevel;
        public int stay;
        public int hasMaxLimit;
        public int eliteLevel;
        public int hasCavalery;
        public int equipmentLevel;
    }

    /// <summary>
    /// Groups are keyed by name, and each name can hold several WorkGroup instances. A key is
    /// removed as soon as its list empties, so ContainsKey means at least one group of that name
    /// exists.
    /// </summary>
    private Dictionary<WorkGroupName,List<WorkGroup>> workGroups;
    
    /// <summary>
    /// Called from the constructor. Calling it again replaces the dictionary without marking the
    /// old groups for destruction.
    /// </summary>
    public void InitWorkGroup() {
        this.workGroups = new Dictionary<WorkGroupName, List<WorkGroup>>();
    }
    
    /// <summary>
    /// Saves only group IDs, flattened across all names. The grouping by name is rebuilt on bind
    /// from each group's own GetWorkGroupName.
    /// </summary>
    private NPCOrganizationWorkGroupSaveData WorkGroupSerialize() {
        NPCOrganizationWorkGroupSaveData saveData = new NPCOrganizationWorkGroupSaveData();
        saveData.workGroupIDs = new List<int>();
        
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                saveData.workGroupIDs.Add(workGroup.id);
            }
        }

        return saveData;
    }

    private void WorkGroupLoadSaveData(NPCOrganizationWorkGroupSaveData saveData)
    {
        
    }
    
    /// <summary>
    /// A null save data leaves the dictionary empty, and WorkGroupAfterLoadingFinished will then
    /// create the start groups. IDs that no longer resolve in workGroupDB are skipped without an
    /// error.
    /// </summary>
    private void WorkGroupBindSaveData(NPCOrganizationWorkGroupSaveData saveData) {
        if (saveData == null) {
            return;
        }
        
        foreach (var data in saveData.workGroupIDs) {
            WorkGroup workGroup = NPCManager.instance.workGroupDB.GetItemByID(data);
            if (workGroup != null) {
                AddWorkGroup(workGroup);
            }
        }
    }

    /// <summary>
    /// Runs after binding, so loaded groups are already in the dictionary. It first adds start
    /// groups that are missing, then drops any group name that the factory no longer lists for this
    /// organization type, and finally assigns members.
    /// </summary>
    private void WorkGroupAfterLoadingFinished()
    {
        // Start groups are created only when no group of that name was loaded, so a loaded save
        // keeps its own groups and their member limits.
        List<WorkGroupDefinition> possibleWorkGroups = NPCManager.instance.workGroupFactory.GetWorkGroupsForStart(this.organizationType);
        foreach (var workGroupDefinition in possibleWorkGroups) {
            // A definition for a name that already has any group is skipped, even when several
            // groups of that name exist.
            if (!this.workGroups.ContainsKey(workGroupDefinition.workGroupName)) {
                WorkGroup workGroup = NPCManager.instance.workGroupFactory.CreateWorkGroup(workGroupDefinition, this);
                AddWorkGroup(workGroup);

                //set max member count
                if (workGroup.MemberMaxCountCanBeAdjusted()) {
                    // Only groups whose limit is adjustable get the starting limit from the
                    // definition; other groups keep whatever the factory set.
                    workGroup.SetMaxMembers(workGroupDefinition.singleGeneratedFromStartStartingMemberMaxCount);
                }
            }
        }

        //check what workgroups can be only created in-game and clear those that cannot be created from the org
        List<WorkGroupName> workGroupsInStartWorkGroupList = Utils.ToEnumList(NPCManager.instance.workGroupFactory.GetAllWorkGroups(this.organizationType)); 
        // Keys are copied to an array first, because removing dictionary entries while enumerating
        // Keys would throw InvalidOperationException.
        foreach (var workGroupName in this.workGroups.Keys.ToArray()){
            if (!workGroupsInStartWorkGroupList.Contains(workGroupName)) {
                RemoveWorkGroupListWithoutRedistribution(workGroupName);
            }
        }

        // Redistribution runs once after all additions and removals, instead of once per change.
        RedistributeMembersIntoWorkGroups();
    }

    /// <summary>
    /// Rebuilds work group membership for everyone the groups release. Each member gets at most one
    /// group, chosen by the highest-ranked candidate placement, and limited groups are filled
    /// before unlimited ones. Afterwards it resets AI goals for members whose group changed and
    /// raises the per-group and organization-wide change events.
    /// </summary>
    public void RedistributeMembersIntoWorkGroups()
    {
        // With no groups there is nothing to place members into, so current assignments stay as
        // they are and no events fire.
        if (this.workGroups.Count == 0) {
            return;
        }
        
        // Clergy use fixed posts (Ministry, Novitiate, Monks), handled by a separate method. That
        // path does not invoke onWorkGroupRedistribution.
        if (this.organizationType == OrganizationType.Clergy) {
            RedistributeMembersIntoWorkGroupsForClergy();
            return;
        }
        
        //reset members
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                workGroup.ClearMembersForRedistribution();
            }
        }

        //make sort item for members to be placed in
        List<WorldNPC> availableFamilyMembers = new List<WorldNPC>();
        // Only members left without a group after ClearMembersForRedistribution are candidates.
        // Anyone the clear keeps assigned stays where they are and is not ranked.
        foreach (var familyMember in this.familyMembers) {
            if (familyMember.GetAssignedWorkGroup() == null) {
                availableFamilyMembers.Add(familyMember);
            }
        }

        // Every member and group pair that CanBeAddedToGroup accepts becomes one entry. A member
        // no group accepts gets no entry and ends up without a group.
        List<WorkGroupMemberSortItem> possiblePlacements = new List<WorkGroupMemberSortItem>();
        //generate possiblePlacements
        foreach (var familyMember in availableFamilyMembers) { 
            foreach (var itemForGroup in this.workGroups) {
                foreach (var workGroup in itemForGroup.Value) {
                    // For example, three members and four groups give at most twelve entries, and
                    // the sort then orders all of them together.
                    if (workGroup.CanBeAddedToGroup(familyMember)) {
                        int professionLevel = workGroup.GetMemberMaxProfessionLevel(familyMember);

                        // stay is 1 for the group the member was in at the last recorded
                        // assignment. hasMaxLimit is 1 for groups with an adjustable limit.
                        // eliteLevel and hasCavalery are 1 only when the group asks for that trait
                        // and the member has it.
                        possiblePlacements.Add(new WorkGroupMemberSortItem {
                            professionLevel = professionLevel,
                            npc = familyMember,
                            WorkGroup = workGroup,
                            stay = workGroup == familyMember.GetLastAssignedWorkGroup() ? 1 : 0,
                            hasMaxLimit = workGroup.MemberMaxCountCanBeAdjusted() ? 1 : 0,
                            eliteLevel = (!workGroup.GetIsMarkedToBeWellTrained() || !workGroup.GetIsWellTrained(familyMember)) ? 0 : 1,
                            hasCavalery = (!workGroup.GetIsMarkedToHaveHorses() || !familyMember.HasSkill(Skills.SkillName.HorseRiding)) ? 0 : 1,
                            equipmentLevel = workGroup.GetEquipmentLevelForRedistribution(familyMember),
                        });
                    }
                }
            }
        }

        //sort possiblePlacements
        possiblePlacements.Sort(
            (WorkGroupMemberSortItem itemA, WorkGroupMemberSortItem itemB) =>
                itemA.hasMaxLimit != itemB.hasMaxLimit ? itemB.hasMaxLimit - itemA.hasMaxLimit :
                itemA.eliteLevel != itemB.eliteLevel ? itemB.eliteLevel - itemA.eliteLevel :
                itemA.hasCavalery != itemB.hasCavalery ? itemB.hasCavalery - itemA.hasCavalery : 
                itemB.equipmentLevel != itemA.equipmentLevel ? itemB.equipmentLevel - itemA.equipmentLevel :
                itemB.professionLevel != itemA.professionLevel ? itemB.professionLevel - itemA.professionLevel :
                itemB.stay - itemA.stay
        );

        //redistribute
        HashSet<WorldNPC> addedNPCs = new HashSet<WorldNPC>();
        //pass 1, add members with maxes and elite and cavalery puts
        foreach (var placement in possiblePlacements) {
            // The entries are sorted in descending order by hasMaxLimit, then eliteLevel,
            // hasCavalery, equipmentLevel, professionLevel and stay. For example, entry A
            // (hasMaxLimit 1, eliteLevel 0) beats entry B (hasMaxLimit 0, eliteLevel 1), because
            // the comparator returns 0 - 1 = -1. The first entry reached for a member is therefore
            // that member's best option. List.Sort is not stable, so entries that tie on every
            // field have no fixed order.
            if (!addedNPCs.Contains(placement.npc)) { //in case we have handled it previously
                //make sure the npc has not handled it due to max sizes
                if (placement.WorkGroup.MemberMaxCountCanBeAdjusted() && placement.WorkGroup.IsFull()) {
                    // A full group with an adjustable limit is skipped, and the member falls
                    // through to a lower-ranked entry. Groups without an adjustable limit are
                    // never skipped in this pass.
                    continue;
                }
                
                // A member is added once here and then ignored for all later entries, which keeps
                // each member in a single group.
                placement.WorkGroup.AddMember(placement.npc);
                addedNPCs.Add(placement.npc);
            }
        }
        //pass 2, add people with no maxes
        foreach (var placement in possiblePlacements) {
            // Only members whose every entry pointed at a full adjustable group are still unplaced
            // here. They get their highest-ranked entry, and this loop does not check IsFull.
            if (!addedNPCs.Contains(placement.npc)) { //in case we had it previously
                placement.WorkGroup.AddMember(placement.npc);
                addedNPCs.Add(placement.npc);
            }
        }
        
        //set updates
        if (this.activeOrganization != null) {
            // This block runs only while the organization has an ActiveOrganization. Without one,
            // UpdateLastAssignedWorkGroup is not called, so the stay flag keeps comparing against
            // the older assignment.
            foreach (var member in familyMembers) {
                // ChangedWorkGroup is checked before UpdateLastAssignedWorkGroup. Reversing the
                // two calls would compare a member against the group they were just placed in.
                if (member.ChangedWorkGroup()) {
                    if (member.HasActiveNPC()) {
                        member.activeNPC.AIAgent.ResetGoalAndActivities();
                    }
                }
                
                // The assignment recorded here is what the next redistribution's stay flag
                // compares against.
                member.UpdateLastAssignedWorkGroup();
            }
        }
        
        // Every group raises onWorkGroupChanged, whether or not its members changed.
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                NPCManager.instance.onWorkGroupChanged.Invoke(workGroup);
            }
        }
        // Listeners on the organization-wide event run after all per-group events have fired.
        onWorkGroupRedistribution.Invoke();
    }

    /// <summary>
    /// Adds each group through AddWorkGroup, so each one gets its organization back-link. No
    /// redistribution happens here.
    /// </summary>
    private void AddWorkGroups(List<WorkGroup> workGroups) {
        foreach (var workGroup in workGroups) {
            AddWorkGroup(workGroup);
        }
    }

    /// <summary>
    /// Appends the group under its name and creates the list on the first use of that name. The
    /// same instance is not checked for duplicates, so adding it twice lists it twice.
    /// </summary>
    public void AddWorkGroup(WorkGroup workGroup) {
        var key = workGroup.GetWorkGroupName();
        if (!this.workGroups.ContainsKey(key)) {
            this.workGroups.Add(key, new List<WorkGroup>());
        }
        this.workGroups[key].Add(workGroup);
        // Sets the group's back-link to this organization, which keeps the two sides consistent
        // after a bind or a creation.
        workGroup.SetOrganizaiton(this);
    }

    /// <summary>
    /// Used during load cleanup, where a single redistribution follows once all removals are done.
    /// An absent name is ignored.
    /// </summary>
    private void RemoveWorkGroupListWithoutRedistribution(WorkGroupName workGroupType) {
        if (this.workGroups.ContainsKey(workGroupType)) {
            foreach (WorkGroup workGroup in this.workGroups[workGroupType]) {
                // Each group is only marked in workGroupDB here; the database carries out the
                // destruction later.
                NPCManager.instance.workGroupDB.MarkItemToBeDestroyed(workGroup);
            }
            this.workGroups[workGroupType].Clear();
            // The list is cleared before its key is removed, so any other holder of that list
            // reference sees it empty.
            this.workGroups.Remove(workGroupType);
        }
    }

    /// <summary>
    /// Removes a single group, marks it for destruction and immediately re-places members. The
    /// group's name must be a key in workGroups, or the indexer throws KeyNotFoundException.
    /// </summary>
    public void RemoveWorkGroup(WorkGroup workGroup) {
        //remove from dict list
        WorkGroupName groupNameType = workGroup.GetWorkGroupName();
        this.workGroups[groupNameType].Remove(workGroup);
        // An emptied list has its key removed, so name lookups such as the ContainsKey check in
        // WorkGroupAfterLoadingFinished see the group as gone. The group is then marked for
        // destruction and redistribution runs on the remaining groups.
        if (this.workGroups[groupNameType].Count == 0) {
            this.workGroups.Remove(groupNameType);
        }
        
        //remove from DB
        NPCManager.instance.workGroupDB.MarkItemToBeDestroyed(workGroup);
        
        //redistribute members
        RedistributeMembersIntoWorkGroups();
    }
    
    /// <summary>
    /// Returns true only when the member's group shares a profession with the required professions
    /// of at least one owned zone that uses tools. Organizations with no ActiveOrganization always
    /// get false.
    /// </summary>
    public bool ShouldMemberUseToolsByWorkGroup(ActiveNPC member)
    {
        var workGroup = member.GetAssignedWorkGroup();
        if (workGroup == null) {
            return false;
        }

        // The group's profession list is compared by Contains against each required profession.
        List<NPCProfessionName> professionsInWorkGroup = workGroup.GetWorkGroupProfessions();

        if (professionsInWorkGroup.Count == 0){
            //Should not happen
            return false;
        }

        // Owned zones come from the ActiveOrganization, so an organization that is not on the map
        // never uses tools by this rule.
        if (this.activeOrganization != null) {
            //make sure the owned zones use tools and have any required professions
            var ownedZones = this.activeOrganization.GetOwnedZones(false);
            foreach (Zone ownedZone in ownedZones) {
                // A zone must both use tools and have a non-empty list of required professions
                // before its profession set is compared.
                if (ownedZone.GetZoneAsset().zoneUsesTools) {
                    if (ownedZone.GetZoneAsset().GetRequiredProfessions().Count > 0) {
                        
                        // The zone's cached set is what gets iterated, while the emptiness test
                        // above reads the zone asset's list.
                        HashSet<NPCProfessionName> requiredProfessions = ownedZone.requiredProfessionsSet;
                        
                        foreach (var requiredProfession in requiredProfessions) {
                            if (professionsInWorkGroup.Contains(requiredProfession)) {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Returns the live dictionary, so callers that add or remove entries change this
    /// organization's state directly.
    /// </summary>
    public Dictionary<WorkGroupName, List<WorkGroup>> GetWorkGroups() {
        return this.workGroups;
    }

    /// <summary>
    /// Builds a new dictionary with new lists that hold the same WorkGroup objects. Callers can
    /// iterate it while the real dictionary changes, but changes to a group still affect the shared
    /// group.
    /// </summary>
    public Dictionary<WorkGroupName, List<WorkGroup>> GetWorkGroupsCopy() {
        Dictionary<WorkGroupName, List<WorkGroup>> newDict = new Dictionary<WorkGroupName, List<WorkGroup>>();
        foreach (var item in this.workGroups) {
            List<WorkGroup> list = new List<WorkGroup>();
            foreach (var workGroup in item.Value) {
                list.Add(workGroup);
            }
            newDict.Add(item.Key, list);
        }

        return newDict;
    }

    /// <summary>
    /// Linear search across all names. Returns null when no group has that ID.
    /// </summary>
    public WorkGroup GetWorkGroupWithID(int id) {
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                if (workGroup.id == id) {
                    return workGroup;
                }
            }
        }
        return null;
    }
    #endregion

    #region AGENTFILTER
    /// <summary>
    /// Pairs a filter with its UI type order and an instance number, which is used to break ties
    /// inside one type.
    /// </summary>
    private struct AgentFilterSortItem {
        public IAgentFilter agentFilter;
        public int typeSortID;
        public int instanceID;
    }

    /// <summary>
    /// Builds the list of filters for display: one entry per work group, plus a prisoners filter
    /// for the ruling organization. The result is sorted by UI order and then by group number.
    /// </summary>
    public List<IAgentFilter> CreateAgentFilterListWithDisplayOrder()
    {
        List<AgentFilterSortItem> sortItems = new List<AgentFilterSortItem>();
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                // Each work group is itself used as an IAgentFilter.
                sortItems.Add(new AgentFilterSortItem(){agentFilter = workGroup, typeSortID = workGroup.GetUIOrderID(), instanceID = workGroup.GetNumID()});
            }
        }

        //Add prisoners for ruling family
        if (IsRulingOrganization()) {
            // The prisoners filter is shared from NPCManager's definitions. Its instance number is
            // 0, so it sorts ahead of groups that have the same UI order and a positive number.
            AgentFilterDefinition prisonerDefinition = NPCManager.instance.agentFilterDefinitions[AgentFilterType.Prisoners];
            sortItems.Add(new AgentFilterSortItem(){agentFilter = prisonerDefinition, typeSortID = prisonerDefinition.GetUIOrderID(), instanceID = 0});
        }

        // Sorts ascending by typeSortID, then by instanceID. For example, (2,5), (1,9), (2,3)
        // become (1,9), (2,3), (2,5).
        sortItems.Sort((AgentFilterSortItem itemA, AgentFilterSortItem itemB) => itemA.typeSortID == itemB.typeSortID ? itemA.instanceID - itemB.instanceID : itemA.typeSortID - itemB.typeSortID);

        List<IAgentFilter> agentFilterList = new List<IAgentFilter>();
        foreach (AgentFilterSortItem item in sortItems) {
            agentFilterList.Add(item.agentFilter);            
        }

        return agentFilterList;
    }
    #endregion

    #region WORKGROUPS
    /// <summary>
    /// A family business counts as peasant when its family profession does not map to the Artisan
    /// social class.
    /// </summary>
    public bool IsPeasantFamilyBusiness()
    {
        return this.organizationType == OrganizationType.FamilyBusiness && !FamilyProfessionIsArtisan();
    }

    /// <summary>
    /// The new limit takes effect at once, because every member is re-placed under it.
    /// </summary>
    public void SetWorkGroupMaxMembers(WorkGroup selectedWorkGroup, int newMaxMemberCount) {
        selectedWorkGroup.SetMaxMembers(newMaxMemberCount);
        RedistributeMembersIntoWorkGroups();
    }

    /// <summary>
    /// Averages happiness only over members present on the map (active members) in groups of the
    /// given category. With no such members it returns 1 instead of dividing by zero.
    /// </summary>
    public float GetAverageHappinessOfWorkGroupCategory(WorkGroupCategory workGroupCategory) {
        float happinessTotal = 0f;
        int npcCount = 0;
        foreach (var item in this.workGroups) {
            if (NPCManager.instance.GetWorkGroupCategory(item.Key) == workGroupCategory) {
                foreach (var workGroup in item.Value) {
                    foreach (ActiveNPC npc in workGroup.GetActiveMembers()) {
                        happinessTotal += npc.GetHappiness();
                        npcCount++;
                    }
                }
            }
        }

        // For example, three active members with happiness 0.5, 0.7 and 0.9 give 2.1 / 3 = 0.7,
        // and no members gives 1.
        float happinessValue = 1f;
        if (npcCount != 0) {
            happinessValue = happinessTotal / npcCount; 
        }
        
        return happinessValue;
    }

    /// <summary>
    /// Counts all members of the group through GetMemberCount, not only active ones. Returns on the
    /// first non-empty group found in the category.
    /// </summary>
    public bool HasMemberInSocialPurposeType(WorkGroupCategory workGroupCategory) {
        foreach (var item in this.workGroups) {
            if (NPCManager.instance.GetWorkGroupCategory(item.Key) == workGroupCategory) {
                foreach (var workGroup in item.Value) {
                    if (workGroup.GetMemberCount() > 0) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Lists the groups the factory allows this organization type to create during play.
    /// </summary>
    public List<WorkGroupDefinition> GetCreatableWorkGroups() {
        return NPCManager.instance.workGroupFactory.GetCreatableWorkGroups(this.organizationType);
    }
    #endregion
    
    /// <summary>
    /// These three properties read through baseOrganization. They throw NullReferenceException
    /// before SetBaseOrganization is called and after OnDestroyDBItem clears it.
    /// </summary>
    public string organizationName => this.baseOrganization.GetOrganizationName();
    public NPCProfessionName familyProfession => this.baseOrganization.GetAssociatedProfession();
    public OrganizationType organizationType => this.baseOrganization.GetOrganizationType();
    
    public QuestEvent onQuestCompleted = new QuestEvent();
    /// <summary>
    /// Invoked at the end of the general redistribution path, after every per-group
    /// onWorkGroupChanged event has fired.
    /// </summary>
    public UnityEngine.Events.UnityEvent onWorkGroupRedistribution = new UnityEngine.Events.UnityEvent();
    /// <summary>
    /// Numeric database ID, returned by GetNumID and used as the suffix in GetID.
    /// </summary>
    public int id;
    /// <summary>
    /// Two-way link that SetBaseOrganization keeps in step with baseOrganization.worldOrganization.
    /// </summary>
    public BaseOrganization baseOrganization;
    
    /// <summary>
    /// Non-null only while the organization is present on the map. Many methods skip map-side work
    /// when it is null.
    /// </summary>
    public ActiveOrganization activeOrganization;
    /// <summary>
    /// Rebuilt from questDB on bind, and pruned or extended each morning for noble families.
    /// </summary>
    public List<Quest> availableQuests;
    public List<Delivery> activeDeliveries;
    public List<Delivery> carriedDeliveries;

    /// <summary>
    /// Who controls the organization. Settlement ownership is what IsControlledOrOwnedByPlayer and
    /// IsRulingOrganization test.
    /// </summary>
    private OrganizationOwner organizationOwner;
    /// <summary>
    /// World time of the last SetOrganizationOwner call. It is saved and restored, but not changed
    /// when the owner is loaded.
    /// </summary>
    private uint lastSetOrganizationOwnerTimestamp;
    /// <summary>
    /// Ordered list of member NPCs. GetMembers exposes it live and GetFamilyMembers returns a copy.
    /// When no better heir is found, the first entry is the fallback head.
    /// </summary>
    private List<WorldNPC> familyMembers;
    /// <summary>
    /// Animals grouped by species name. An entry is removed once its list empties.
    /// </summary>
    private Dictionary<AnimalName, List<WorldAnimal>> animalMemberDict;
    /// <summary>
    /// Null is allowed, and clergy leave it vacant. For other types, RemoveMember and Serialize try
    /// to refill it through FindNewFamilyHead.
    /// </summary>
    private WorldNPC headOfOrganization;
    
    /// <summary>
    /// Keyed by the other organization, whichever side of the relationship it sits on.
    /// </summary>
    public Dictionary<WorldOrganization, OrganizationRelationship> organizationRelationships;

    /// <summary>
    /// Cleared when that NPC dies or leaves the map, through the listeners added in
    /// AfterLoadingFinished.
    /// </summary>
    public ActiveNPC adoptionTargetNPC;
    /// <summary>
    /// Guards AfterLoadingFinished so that listeners are not added twice and groups are not rebuilt
    /// twice.
    /// </summary>
    private bool hasExecutedAfterLoadingFinished;

    /// <summary>
    /// Once true, the pet preference is kept as saved and is not rolled again.
    /// </summary>
    private bool hasRolledAnimalPreference;
    /// <summary>
    /// Clergy and ruling organizations are never pet lovers; for others it is a random roll.
    /// </summary>
    public bool isPetLover;
    /// <summary>
    /// A value in [0, 1] that is rolled only for pet lovers; otherwise it stays at its loaded or
    /// default value.
    /// </summary>
    public float petDogCatPercentagePreference;
    
    //UpdatedFlags
    private uint lastNobleFamilyInfluenceTimestamp;
    /// <summary>
    /// The pending counter offer. Set by CreateMarriageCounterOffer, cleared by accept or decline,
    /// and saved while present.
    /// </summary>
    private MarriageCounterOffer standingCounterOffer;
    /// <summary>
    /// Set on every marriage request, even one that is rejected, and used as the start of the
    /// request cooldown.
    /// </summary>
    private uint lastMarriageOfferTimestamp;
    
    //Wealth
    private WealthClass wealthClass;
    /// <summary>
    /// Wealth measured at the last market update. Its previous value moves to
    /// totalLastLastDayFamilyWealth before it is recomputed.
    /// </summary>
    public int totalLastDayFamilyWealth;
    /// <summary>
    /// Kept only so GetWealthLastDayDifference can report the change since the market update before
    /// the last.
    /// </summary>
    private int totalLastLastDayFamilyWealth;
    
    //Delivery
    public DeliveryEvent onActiveDeliveryChange;
        
    //Hosting
    public ZoneBehaviors.VillaBehavior hostedInVilla;
    /// <summary>
    /// World time at which the hosting started. Arrival and the end of the visit are measured in
    /// seconds from it in OnMinuteTick.
    /// </summary>
    public uint hostedInVillaTimestamp;
    /// <summary>
    /// Flags collected during a hosting visit. They are reset when the family arrives and turned
    /// into a relationship change when the visit ends.
    /// </summary>
    public HostingImpactFlags hostingImpact;
    
    // Donations
    public uint lastNobleDonationTimestamp;

    /// <summary>
    /// Creates empty collections so members, relationships and groups can be added before any load.
    /// baseOrganization is still null here, so the type and name properties need
    /// SetBaseOrganization first.
    /// </summary>
    public WorldOrganization()
    {
        this.familyMembers = new List<WorldNPC>();
        this.animalMemberDict = new Dictionary<AnimalName, List<WorldAnimal>>();
        this.organizationRelationships = new Dictionary<WorldOrganization, OrganizationRelationship>();
        this.availableQuests = new List<Quest>();
        this.activeDeliveries = new List<Delivery>();
        this.carriedDeliveries = new List<Delivery>();
        
        this.onActiveDeliveryChange = new DeliveryEvent();

        this.hostingImpact = new HostingImpactFlags();
        
        // Work group storage is created last. The constructor does not create groups themselves;
        // that happens in WorkGroupAfterLoadingFinished.
        this.InitWorkGroup();
    }

    #region Save
    /// <summary>
    /// Turns the organization into save data made of IDs and plain values. Referenced objects are
    /// stored by their numeric ID and are resolved again in BindSaveData.
    /// </summary>
    public ISerializableItem Serialize()
    {
        WorldOrganizationSaveData saveData = new WorldOrganizationSaveData();
        
        saveData.id = this.id;
        saveData.baseID = this.baseOrganization.GetNumID();
        saveData.familyController = (int)this.organizationOwner;
        saveData.lastSetOrganizationOwnerTimestamp = this.lastSetOrganizationOwnerTimestamp;
        // A missing head is saved as -1.
        if (this.headOfOrganization != null) {
            saveData.headOfOrganizationID = this.headOfOrganization.id;    
        } else {
            saveData.headOfOrganizationID = -1;

            // For non-clergy types, a missing head triggers a succession search during saving. The
            // found head is set on the live organization as well as written to the save data.
            if (this.organizationType != OrganizationType.Clergy) {
                Logger.LogAllError("Family head is null during serialization, should not happen"); 
                // FindNewFamilyHead runs with headOfOrganization null, so it starts from the
                // oldest member; if no heir is found it falls back to the first member, or null
                // when there are no members.
                SetHeadOfOrganization(FindNewFamilyHead()); //fail safe
                if (this.headOfOrganization != null) {
                    saveData.headOfOrganizationID = this.headOfOrganization.id;
                }
            }
        }

        // Members are stored by numeric ID in list order, which keeps the familyMembers[0]
        // fallback the same after a load.
        saveData.memberIDs = new List<int>();
        foreach (var worldNPC in this.familyMembers) {
            saveData.memberIDs.Add(worldNPC.GetNumID());
        }

        saveData.animalMembersIds = new List<int>();
        foreach (List<WorldAnimal> worldAnimalList in animalMemberDict.Values) {
            foreach (var worldAnimal in worldAnimalList) {
                saveData.animalMembersIds.Add(worldAnimal.GetNumID());    
            }
        }

        // When there is no target, the field is left unset. BindSaveData only resolves values
        // above zero.
        if (this.adoptionTargetNPC != null) {
            saveData.adoptionTargetNPCID = this.adoptionTargetNPC.GetNumID();
        }
        
        saveData.organizationRelationshipIDs = new List<int>();
        foreach (var item in this.organizationRelationships) {
            saveData.organizationRelationshipIDs.Add(item.Value.GetNumID());
        }

        // Work group data is saved for every type; clergy data is added only for clergy.
        saveData.workGroupSaveData = WorkGroupSerialize();
        if (this.organizationType == OrganizationType.Clergy) {
            saveData.clergySaveData = ClergySerialize();
        }
        
        saveData.hasRolledAnimalPreference = this.hasRolledAnimalPreference;
        saveData.isPetLover = this.isPetLover;
        saveData.petDogCatPercentagePreference = this.petDogCatPercentagePreference;

        //Wealth
        saveData.wealthClass = (int)this.wealthClass;
        saveData.totalLastDayFamilyWealth = totalLastDayFamilyWealth;
        saveData.totalLastLastDayFamilyWealth = totalLastLastDayFamilyWealth;
        
        //Updated Flags
        saveData.lastMarriageOfferTimestamp = this.lastMarriageOfferTimestamp;
        saveData.lastNobleFamilyInfluenceTimestamp = lastNobleFamilyInfluenceTimestamp;
        
        //Delivery
        saveData.activeDeliveriesIDs = new int[this.activeDeliveries.Count];
        // Deliveries are written as fixed-size ID arrays, with the same index order as the lists.
        int index = 0;
        foreach (var activeDelivery in this.activeDeliveries) {
            saveData.activeDeliveriesIDs[index] = activeDelivery.GetNumID();
            index++;
        }
        saveData.carriedDeliveriesIDs = new int[this.carriedDeliveries.Count];
        index = 0;
        foreach (var carriedDelivery in this.carriedDeliveries) {
            saveData.carriedDeliveriesIDs[index] = carriedDelivery.GetNumID();
            index++;
        }

        // The offer serializes itself, and the result is cast to its concrete save type so it fits
        // the typed field.
        if (this.standingCounterOffer != null) {
            saveData.marriageCounterOfferSaveData = (MarriageCounterOfferSaveData)this.standingCounterOffer.Serialize();
        }
        
        //Hosting
        saveData.hostedInVillaID = this.hostedInVilla == null ? -1 : this.hostedInVilla.GetParentZone().GetNumID();
        // The villa is saved as its parent zone's ID, or -1 when none, which the bind step checks
        // for.
        saveData.hostedInVillaTimestamp = this.hostedInVillaTimestamp;
        saveData.hostingImpactBadBed = this.hostingImpact.badBed;
        saveData.hostingImpactBadMeal = this.hostingImpact.badMeal;
        saveData.hostingImpactBadTemperature = this.hostingImpact.badTemperature;
        saveData.hostingImpactUglyVilla = this.hostingImpact.uglyVilla;
        saveData.hostingImpactNoBishopOrChapel = this.hostingImpact.noBishopOrChapel;
        
        // Donations
        saveData.lastNobleDonationTimestamp = this.lastNobleDonationTimestamp;
        return saveData;
    }
    
    /// <summary>
    /// Restores plain values only; references to other database items wait for BindSaveData.
    /// organizationType is read here, so baseOrganization must already be set.
    /// </summary>
    public System.Collections.IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        // The cast throws InvalidCastException for any other save data type.
        WorldOrganizationSaveData castedSaveData = (WorldOrganizationSaveData)saveData;
        this.id = castedSaveData.id;
        
        this.organizationOwner = (OrganizationOwner)castedSaveData.familyController;
        this.lastSetOrganizationOwnerTimestamp = castedSaveData.lastSetOrganizationOwnerTimestamp;
    
        // The clergy part is loaded only when the base organization reports the Clergy type.
        WorkGroupLoadSaveData(castedSaveData.workGroupSaveData);
        if (this.organizationType == OrganizationType.Clergy) {
            ClergyLoadSaveData(castedSaveData.clergySaveData);
        }
        
        this.hasRolledAnimalPreference = castedSaveData.hasRolledAnimalPreference;
        this.isPetLover = castedSaveData.isPetLover;
        this.petDogCatPercentagePreference = castedSaveData.petDogCatPercentagePreference;

        //Wealth
        this.wealthClass = (WealthClass)castedSaveData.wealthClass;
        // A class of 0 (none) is mapped to Poor so that every loaded organization has a usable wealth class.
        if (this.wealthClass == 0) {
            this.wealthClass = WealthClass.Poor;
        }
        this.totalLastDayFamilyWealth = castedSaveData.totalLastDayFamilyWealth;
        this.totalLastLastDayFamilyWealth = castedSaveData.totalLastLastDayFamilyWealth;

        //Updated flags
        this.lastMarriageOfferTimestamp = castedSaveData.lastMarriageOfferTimestamp;
        // The offer is created here but bound in BindSaveData, which calls
        // standingCounterOffer.BindSaveData. That call needs this step to have run first.
        if (castedSaveData.marriageCounterOfferSaveData != null) {
            this.standingCounterOffer = new MarriageCounterOffer();
            // MoveNext runs the offer's loader up to its first yield, so the offer is restored at
            // once instead of as a coroutine.
            this.standingCounterOffer.LoadSaveData(castedSaveData.marriageCounterOfferSaveData).MoveNext();
        }
        
        //Noble Flags
        this.lastNobleFamilyInfluenceTimestamp = castedSaveData.lastNobleFamilyInfluenceTimestamp;
        
        //Noble Hosting
        this.hostedInVillaTimestamp = castedSaveData.hostedInVillaTimestamp;
        // A fresh flag object replaces the one made in the constructor, and each saved flag is
        // copied into it.
        this.hostingImpact = new HostingImpactFlags();
        this.hostingImpact.badBed = castedSaveData.hostingImpactBadBed;
        this.hostingImpact.badMeal = castedSaveData.hostingImpactBadMeal;
        this.hostingImpact.badTemperature = castedSaveData.hostingImpactBadTemperature;
        this.hostingImpact.uglyVilla = castedSaveData.hostingImpactUglyVilla;
        this.hostingImpact.noBishopOrChapel = castedSaveData.hostingImpactNoBishopOrChapel;
        
        //Noble Donations
        this.lastNobleDonationTimestamp = castedSaveData.lastNobleDonationTimestamp;
        // Finishes in a single step; the method is an iterator only to match the interface.
        yield break;
    }
    
    /// <summary>
    /// Resolves saved IDs into live objects from the manager databases. Relationships, quests and
    /// deliveries are rebuilt from scratch here, while members and animals are appended to the
    /// existing collections.
    /// </summary>
    public System.Collections.IEnumerator BindSaveData(ISerializableItem saveData)
    {
        WorldOrganizationSaveData castedSaveData = (WorldOrganizationSaveData)saveData;
        // A head ID of -1, or any unknown ID, leaves the head as whatever the database lookup
        // returns for it.
        this.headOfOrganization = NPCManager.instance.worldNPCDB.GetItemByID(castedSaveData.headOfOrganizationID);
        
        // Members whose IDs no longer resolve are dropped without an error.
        foreach (int npcID in castedSaveData.memberIDs) {
            WorldNPC tryMember = NPCManager.instance.worldNPCDB.GetItemByID(npcID);
            if (tryMember != null) { 
                this.familyMembers.Add(tryMember);
            }
        }

        // Animals go through AddAnimalToDict only, which does not set their organization or touch
        // an ActiveOrganization.
        foreach (int animalId in castedSaveData.animalMembersIds) {
            WorldAnimal worldAnimal = AnimalManager.instance.worldAnimalDB.GetItemByID(animalId);
            if (worldAnimal != null) {
                AddAnimalToDict(worldAnimal);
            }
        }

        // Only positive IDs are looked up, so both an unset value and -1 leave the target null.
        if (castedSaveData.adoptionTargetNPCID > 0) {
            this.adoptionTargetNPC = NPCManager.instance.activeNPCDB.GetItemByID(castedSaveData.adoptionTargetNPCID);
        }
        
        // A relationship that is missing, or that has a null counterpart, is logged and skipped;
        // the rest still load.
        foreach (int relationshipID in castedSaveData.organizationRelationshipIDs) {
            OrganizationRelationship organizationRelationship = NPCManager.instance.organizationRelationshipDB.GetItemByID(relationshipID);
            if (organizationRelationship != null) {
                // Each relationship stores both participants, and the key is whichever participant
                // is not this organization.
                WorldOrganization key = organizationRelationship.participantA == this ? organizationRelationship.participantB : organizationRelationship.participantA;
                if (key != null) {
                    // Dictionary.Add throws ArgumentException if two saved relationships have the
                    // same counterpart.
                    this.organizationRelationships.Add(key, organizationRelationship);
                } else {
                    Logger.LogAllError("Trying to add relationship where family participant is null.");
                }
            } else {
                Logger.LogAllError("Relationship is null for family " + this.organizationName);
            }
        }
        
        // Quests are not saved by ID; they are recovered by asking questDB for every quest whose
        // giver is this organization.
        this.availableQuests = new List<Quest>();
        this.availableQuests.AddRange(NPCManager.instance.questDB.GetQuestsOfQuestgiver(this));

        // Deliveries are looked up one by one and appended in saved order. Null arrays leave the
        // lists empty.
        this.activeDeliveries = new List<Delivery>();
        if (castedSaveData.activeDeliveriesIDs != null) {
            foreach (var deliveryNumID in castedSaveData.activeDeliveriesIDs) {
                this.activeDeliveries.Add(EconomyManager.instance.deliveryDB.GetItemByID(deliveryNumID));
            }    
        }

        this.carriedDeliveries = new List<Delivery>();
        if (castedSaveData.carriedDeliveriesIDs != null) {
            foreach (var deliveryNumID in castedSaveData.carriedDeliveriesIDs) {
                this.carriedDeliveries.Add(EconomyManager.instance.deliveryDB.GetItemByID(deliveryNumID));    
            }
        }
            
        // This relies on LoadSaveData having created standingCounterOffer from the same save data.
        if (castedSaveData.marriageCounterOfferSaveData != null) {
            this.standingCounterOffer.BindSaveData(castedSaveData.marriageCounterOfferSaveData).MoveNext();
        }
        
        // The villa link is restored only when the save is not older than the version checked
        // here; older saves leave hostedInVilla null.
        if (!LoadingManager.instance.IsLoadedVersionBefore(1, 2, 0)) {
            if (castedSaveData.hostedInVillaID != -1) {
                this.hostedInVilla = BuildManager.instance.zoneDB.GetItemByID(castedSaveData.hostedInVillaID).GetZoneBehaviour() as ZoneBehaviors.VillaBehavior;
            }
        }
        
        // Work groups are bound last, after members, so the groups can be re-filled against a
        // complete member list.
        WorkGroupBindSaveData(castedSaveData.workGroupSaveData);

        if (this.organizationType == OrganizationType.Clergy) {
            ClergyBindSaveData(castedSaveData.clergySaveData);
        }

        yield break;
    }

    /// <summary>
    /// The final load step; it runs only once per instance. It completes the base organization,
    /// creates missing relationships and groups, redistributes members and then subscribes to the
    /// events it needs.
    /// </summary>
    public System.Collections.IEnumerator AfterLoadingFinished()
    {
        // A second call returns at once, which prevents duplicate listeners and a second round of
        // group creation.
        if (this.hasExecutedAfterLoadingFinished) {
            yield break;
        }

        // Saves from before the preference existed get a roll here; saves that already have one
        // keep it.
        if (!this.hasRolledAnimalPreference) {
            RollAnimalPreference();
        }
        
        // The flag is set before the remaining work, so a repeat call cannot get past the guard
        // while this call is still running.
        this.hasExecutedAfterLoadingFinished = true;
        this.baseOrganization.AfterLoadingFinished().MoveNext();
        
        // Relationships come before work groups. Both must exist before the listeners and ticks
        // below can use them.
        InitializeOrganizationRelationships(); 
        WorkGroupAfterLoadingFinished();

        if (this.organizationType == OrganizationType.Clergy) {
            ClergyAfterLoadingFinished();
        }
        
        // These subscriptions are removed in OnDestroyDBItem. Without that removal, a destroyed
        // organization would keep reacting to events.
        NPCManager.instance.OnActiveNPCDeathWithFamily.AddListener(OnNPCDeath);
        NPCManager.instance.OnActiveNPCLeftMap.AddListener(OnNPCLeftMap);
        NPCManager.instance.OnWorldOrganizationAdded.Invoke(this);

        // Morning ticks drive noble quests, donations and influence, and minute ticks drive
        // hosting visits.
        GameManager.instance.onMorningStartTick.AddListener(OnMorningTick);
        GameManager.instance.onMinuteTick.AddListener(OnMinuteTick);
        
        // A counter offer restored from the save is reopened after loading.
        if (this.standingCounterOffer != null) {
            OpenMarriageRequested();
        }
        
        yield break;
    }

    /// <summary>
    /// Marks the roll as done first, so it happens once even when the outcome is "not a pet lover".
    /// </summary>
    public void RollAnimalPreference() {
        this.hasRolledAnimalPreference = true;
        // Clergy and ruling organizations are excluded before the roll, so RollChance is not
        // called for them.
        this.isPetLover = !IsClergyOrganization() && !IsRulingOrganization() && MathUtils.RollChance(AnimalManager.instance.animalData.organizationPetLoverChance);
        if (this.isPetLover) {
            this.petDogCatPercentagePreference = UnityEngine.Random.Range(0f,1f);
        }
    }

    /// <summary>
    /// Only clears the adoption target when the dead NPC is that target; other deaths are ignored.
    /// </summary>
    private void OnNPCDeath(ActiveNPC npc, AIAgentDamageType aiAgentDamageType) {
        if (this.adoptionTargetNPC == npc) {
            this.adoptionTargetNPC = null;    
        }
    }

    private void OnNPCLeftMap(ActiveNPC npc) {
        if (this.adoptionTargetNPC == npc) {
            this.adoptionTargetNPC = null;
        }
    }
    #endregion
    
    #region DATABASE
    /// <summary>
    /// String ID built by prefixing the numeric ID, for example "OrganizationWorld_12" for id 12.
    /// </summary>
    public string GetID() {
        return "OrganizationWorld_" + this.id;
    }

    public int GetNumID() {
        return this.id;
    }

    /// <summary>
    /// Marks everything this organization owns for destruction before the database destroys the
    /// organization itself. Animals go first, then members, then work groups, then quests.
    /// </summary>
    public void OnPrepareDestroyDBItem() {
        //clear animals
        foreach (var animal in GetFamilyAnimals()) {
            // GetFamilyAnimals returns a new list, so the loop is not disturbed if marking changes
            // animalMemberDict.
            AnimalManager.instance.worldAnimalDB.MarkItemToBeDestroyed(animal);
        }
        
         //clear members
        foreach (var member in GetFamilyMembers()) {
            // GetFamilyMembers returns a copy for the same reason.
            NPCManager.instance.worldNPCDB.MarkItemToBeDestroyed(member);
        }

        //This should remove activenpc members as well before the database destroys them
        foreach (var item in GetWorkGroupsCopy()) {
            foreach (var workGroup in item.Value) {
                NPCManager.instance.workGroupDB.MarkItemToBeDestroyed(workGroup);
            }
        }
        
        // A copy of availableQuests is iterated, so the loop is not broken if marking removes
        // quests from the list.
        foreach (var quest in new List<Quest>(this.availableQuests)) {
            NPCManager.instance.questDB.MarkItemToBeDestroyed(quest);
        }
    }

    /// <summary>
    /// Undoes the subscriptions made in AfterLoadingFinished, removes this organization's
    /// relationships, announces the removal and clears the base link.
    /// </summary>
    public void OnDestroyDBItem()
    {
        NPCManager.instance.OnActiveNPCLeftMap.RemoveListener(OnNPCLeftMap);
        NPCManager.instance.OnActiveNPCDeathWithFamily.RemoveListener(OnNPCDeath);
        
        GameManager.instance.onMorningStartTick.RemoveListener(OnMorningTick);
        GameManager.instance.onMinuteTick.RemoveListener(OnMinuteTick);
        // Relationships are removed through NPCManager.
        NPCManager.instance.RemoveOrganizationRelationship(this);
 
        NPCManager.instance.OnWorldOrganizationRemoved.Invoke(this);
        // Clears baseOrganization.worldOrganization and baseOrganization. Properties that read
        // through baseOrganization throw after this.
        SetBaseOrganization(null);
    }

    /// <summary>
    /// Sets the head without checking membership; null leaves the position vacant.
    /// </summary>
    public void SetHeadOfOrganization(WorldNPC newOrganizationHead) {
        this.headOfOrganization = newOrganizationHead;
    }

    /// <summary>
    /// Clears the head only when the given NPC is the current head; any other NPC is ignored.
    /// </summary>
    public void TryRemoveHeadOfOrganization(WorldNPC newOrganizationHead) {
        if (this.headOfOrganization == newOrganizationHead) {
            this.headOfOrganization = null;
        }
    }
    
    /// <summary>
    /// The live list. RemoveMember, AddMember and NobelFamilyOnDayTick change the same list, so
    /// callers that loop over it while members change should copy it.
    /// </summary>
    public List<WorldNPC> GetMembers() {
        return this.familyMembers;
    }

    public WorldNPC GetHeadOfOrganization()
    {
        return this.headOfOrganization;
    }

    /// <summary>
    /// Flattens all species lists into one new list, in dictionary order.
    /// </summary>
    public List<WorldAnimal> GetFamilyAnimals() {
        List<WorldAnimal> animals = new List<WorldAnimal>();
        foreach (List<WorldAnimal> animalEntry in animalMemberDict.Values) {
            animals.AddRange(animalEntry);
        }
        return animals;
    }
    //used in notifications to get random members of the family
    public List<WorldNPC> GetFamilyMembers() {
        // A shallow copy: the list is new but the NPCs are shared, so callers can add or remove
        // entries without touching familyMembers.
        List<WorldNPC> members = new List<WorldNPC>();
        foreach (WorldNPC npc in this.familyMembers) {
            members.Add(npc);
        }

        return members;
    }

    /// <summary>
    /// Copies the outer dictionary only; the species lists inside are the same objects as in
    /// animalMemberDict.
    /// </summary>
    public Dictionary<AnimalName, List<WorldAnimal>> GetFamilyAnimalsDict() {
        return new Dictionary<AnimalName, List<WorldAnimal>>(animalMemberDict);
    }
    
    /// <summary>
    /// Creates the species list on the first animal of that species, using one TryGetValue lookup.
    /// </summary>
    private void AddAnimalToDict(WorldAnimal worldAnimal) {
        List<WorldAnimal> animalList;
        if (!animalMemberDict.TryGetValue(worldAnimal.animalName, out animalList)) {
            animalList = new List<WorldAnimal>();
            animalMemberDict.Add(worldAnimal.animalName, animalList);
        }
        animalList.Add(worldAnimal);
    }
    
    /// <summary>
    /// Refuses an animal whose GetActiveOrganization already returns one and logs an error instead.
    /// </summary>
    public void AddAnimalMember(WorldAnimal activeAnimal) {
        // The back-link is set before the animal goes into the dictionary, and the map-side
        // organization is updated only when both sides exist on the map.
        if (activeAnimal.GetActiveOrganization() == null) {
            activeAnimal.SetWorldOrganization(this);
            AddAnimalToDict(activeAnimal);

            // When either side is not on the map, only the world-level data is updated.
            if (this.HasActiveOrganization() && activeAnimal.HasActiveAnimal()) {
                this.activeOrganization.AddActiveAnimalMember(activeAnimal.activeAnimal);
            }
        } else {
            Logger.LogAllError("Animal was given to family while having family");
        }
    }

    /// <summary>
    /// Does nothing unless the animal's world organization is this one. The species list must exist
    /// in that case, or the indexer throws.
    /// </summary>
    public void RemoveAnimalMember(WorldAnimal activeAnimal) {
        if (activeAnimal.GetWorldOrganization() == this) {
            activeAnimal.SetWorldOrganization(null);
            // The species key is removed once its list is empty, which keeps GetFamilyAnimalsDict
            // free of empty entries.
            animalMemberDict[activeAnimal.animalName].Remove(activeAnimal);
            if (animalMemberDict[activeAnimal.animalName].Count == 0) {
                animalMemberDict.Remove(activeAnimal.animalName); 
            }

            if (this.HasActiveOrganization() && activeAnimal.HasActiveAnimal()) {
                this.activeOrganization.RemoveActiveAnimalMember(activeAnimal.activeAnimal);
            }    
        }
    }

    /// <summary>
    /// Appends the member without a duplicate check and sets their organization back-link. With
    /// redistribute true, work groups are rebuilt before the map-side organization is told.
    /// </summary>
    public void AddMember(WorldNPC member, bool redistribute = true)
    {
        // The back-link is set right after the add, so the redistribution below sees this
        // organization on the member.
        this.familyMembers.Add(member);
        member.SetOrganization(this);
        
        // Callers that add several members can pass false and redistribute once at the end.
        if (redistribute) {
            RedistributeMembersIntoWorkGroups();
        }
        
        // Map-side membership is added only when both the organization and the NPC exist on the
        // map.
        if (this.HasActiveOrganization()) {
            if (member.HasActiveNPC()) {
                this.activeOrganization.AddActiveMember(member.activeNPC);
            }
        }
        
        // Listeners receive the organization and the member after all bookkeeping has finished.
        NPCManager.instance.OnWorldOrganizationMemberAdded.Invoke(this, member);
    }

    /// <summary>
    /// Removes a member from the world list, the map list and their work group, and hands the head
    /// position on where needed. An organization that is left with no members, and is not clergy or
    /// the ruling one, is marked for destruction. Members are re-placed afterwards.
    /// </summary>
    public void RemoveMember(WorldNPC member)
    {
        // Nothing happens unless both sides agree on the membership.
        if (this.familyMembers.Contains(member) == false || member.GetWorldOrganization() != this) {
            return; //something went wrong
        }

        // The member leaves familyMembers before succession runs, so FindNewFamilyHead cannot pick
        // the departing NPC through the member list.
        this.familyMembers.Remove(member);
        if (this.HasActiveOrganization()) {
            if (member.HasActiveNPC()) {
                this.activeOrganization.RemoveActiveMember(member.activeNPC);
            }
        }
        
        // The organization link is cleared first, then the member is taken out of any assigned
        // work group.
        member.SetOrganization(null);
        
        //remove group from work group
        member.GetAssignedWorkGroup()?.RemoveMember(member);

        // Clergy leave the head position vacant when the head leaves; no successor is searched
        // for.
        if (this.organizationType == OrganizationType.Clergy) {
            if (member == this.headOfOrganization) {
                this.headOfOrganization = null;
            }
        } else if (this.familyMembers.Count == 0 && !this.IsRulingOrganization()) {
            // An empty, non-ruling organization loses its head and is marked for destruction. The
            // redistribution below still runs, on an empty member list.
            this.headOfOrganization = null;
            NPCManager.instance.worldOrganizationDB.MarkItemToBeDestroyed(this);
        } else if (member == this.headOfOrganization) {
            //find a new head of family if it is null
            if (this.organizationType == OrganizationType.Demesne) {
                // headOfOrganization still points at the departing NPC here, so the search starts
                // from that NPC's relatives. For a Demesne, the new head is also assigned as
                // Ruler.
                SetHeadOfOrganization(FindNewFamilyHead());
                if (this.headOfOrganization != null) {
                    ImportantPersonManager.instance.AssignImportantPerson(this.headOfOrganization, ImportantPersonType.Ruler); //Warning: may not always be ruler, since there is currently only on demesne
                }
            } else {
                // Other types take the search result, which can be null when there are no members
                // left.
                SetHeadOfOrganization(FindNewFamilyHead());
            }
        }

        // Runs for every path through this method, so work groups never keep the removed member.
        RedistributeMembersIntoWorkGroups();
    }

    /// <summary>
    /// This function attempt to find new family head based on the main branch first, then other branches
    /// </summary>
    public WorldNPC FindNewFamilyHead() 
    {
        /*
         * Something important to remember here, this is the order of preference
         * 1. Current head of family's children if alive
         * 2. Third generation child of founder (child of founder's child)
         * 3. Second generation child of founder
         * 4. First generation child of founder
         * Considered as "Main Branch"
         *
         * 5. Branch out Third generation child of founder (Child of founder's currentPartner, child of founder's latestPartner)
         * 6. Branch out Second generation child of founder
         *
         * None of above, head position is left vacant
         */
        List<BaseNPC> searchList = new List<BaseNPC>();
        // With a current head, the search first offers headship to that head's latest partner when
        // the partner is in this organization. Otherwise it picks a search root: the mother of
        // whichever of the head, the head's partner or the latest partner belongs to the direct
        // lineage.
        if (this.headOfOrganization != null) {
            // The null-conditional chain yields null when there is no latest partner or no world
            // NPC, so the comparison with this is false and the search continues.
            if (this.headOfOrganization.baseNPC.GetLatestPartner()?.worldNPC?.GetWorldOrganization() == this) {
                return this.headOfOrganization.baseNPC.GetLatestPartner().worldNPC; //The head's latest partner is in the same organization, give head to partner.
            }
            
            // mom ends up as the mother of the first direct lineage member found among head,
            // partner and latest partner. When none of them is in the lineage, it stays null.
            BaseNPC mom = null;
            if (this.headOfOrganization.baseNPC.IsDirectLineageMember(this.baseOrganization)) {
                mom = this.headOfOrganization.baseNPC.mom;
            } else if (this.headOfOrganization.GetPartner() != null &&
                       this.headOfOrganization.GetPartner().baseNPC.IsDirectLineageMember(this.baseOrganization)) {
                mom = this.headOfOrganization.GetPartner().baseNPC.mom;
            } else if (this.headOfOrganization.baseNPC.GetLatestPartner() != null &&
                       this.headOfOrganization.baseNPC.GetLatestPartner().IsDirectLineageMember(this.baseOrganization)) {
                mom = this.headOfOrganization.baseNPC.GetLatestPartner().mom;
            }
            
            // With mom set, the search list is all of her children, which includes the lineage
            // member and their siblings. Level 0 below looks at these people themselves, so a
            // living sibling who is still in the organization is chosen before anyone one
            // generation down.
            if (mom != null) { //Rule 2, 3, 4
                //Look at the mother's children
                searchList = new List<BaseNPC>(mom.children);
            } else { //Branch rule 2, branch out import is in family member #1.
                //Simple search mode, search the dead head of family for partner child who are childs of the current dead head of family.
                List<BaseNPC> candidates = new List<BaseNPC>();
                // Without a lineage link, the departed head is the only root. Level 0 skips them,
                // because they are no longer a member, and the partner pass and lower levels can
                // still find relatives.
                candidates.Add(this.headOfOrganization.baseNPC);
                searchList = candidates;
            }
        } else { //Branch rule 2, branch out import is in family member #1.
            //Simple search mode, search oldest NPC in the family.
            WorldNPC oldestNPC = null;
            // With no head at all, the oldest member is the root. Smaller birthTime counts as
            // older.
            foreach (WorldNPC npc in this.GetMembers()) {
                if (oldestNPC == null) {
                    oldestNPC = npc;
                    continue;
                }

                // A strict comparison keeps the earlier entry on equal birth times.
                if (oldestNPC.baseNPC.birthTime > npc.baseNPC.birthTime) {
                    oldestNPC = npc;
                    continue;
                }
            }

            // No members means no root and no heir.
            if (oldestNPC == null) {
                return null;
            }
            List<BaseNPC> testList = new List<BaseNPC>();
            testList.Add(oldestNPC.baseNPC);

            searchList = testList;
        }
        // birthTime starts at UInt32.MaxValue so the first valid candidate always wins. It is
        // shared across passes, but any candidate found ends the search.
        WorldNPC candidateForHead = null;
        uint birthTime = UInt32.MaxValue;
        // Three levels are searched: the search list itself, their children, and their
        // grandchildren. At each level, lineage members are tried first and their partners second,
        // and the oldest living member of this organization wins. For example, if no sibling is
        // alive at level 0, the partners of the root's children are tried before anyone at level
        // 1.
        for (int i = 0; i < 3; i++) {
            for (int j = 0; j < searchList.Count; j++) {
                // Direct pass: each person at this depth is inspected themselves.
                FindOldestInSuccession(searchList[j], ref candidateForHead, ref birthTime, i, false);
            }

            if (candidateForHead != null) {
                return candidateForHead;
            }
            
            // Partner pass at the same depth: the current partner of each person is inspected, or
            // their latest partner when there is no current one.
            for (int j = 0; j < searchList.Count; j++) {
                FindOldestInSuccession(searchList[j], ref candidateForHead, ref birthTime, i, true);
            }

            if (candidateForHead != null) {
                return candidateForHead;
            }
        }

        //Both the god awful loop and simple search fails.. return the first member as replacement
        if (familyMembers.Count == 0) {
            // The fallback only applies when members remain; otherwise the head stays vacant.
            return null;
        }
        // The first member in list order becomes head when no relative qualifies.
        return familyMembers[0];
    }

    /// <summary>
    /// Walks level generations down from npc and keeps the oldest qualifying NPC in newHead and
    /// birthTime. At level 0 it inspects npc, or npc's partner when checkPartner is set. Deeper
    /// levels step into the children of whichever of npc, npc's partner or npc's latest partner is
    /// in the direct lineage.
    /// </summary>
    private void FindOldestInSuccession(BaseNPC npc, ref WorldNPC newHead, ref uint birthTime, int level, bool checkPartner)
    {
        // Level 0 is where candidates are actually compared; higher levels only descend.
        if (level == 0) {
            BaseNPC candidateToInspect = null;
            if (checkPartner) {
                if (npc.worldNPC?.GetPartner() != null) {
                    candidateToInspect = npc.worldNPC.GetPartner().baseNPC;
                } else if (npc.GetLatestPartner() != null) {
                    candidateToInspect = npc.GetLatestPartner();
                }
            } else {
                candidateToInspect = npc;
            }

            // A candidate must be alive, a member of this organization and born before the best
            // candidate so far.
            if (candidateToInspect != null && candidateToInspect.IsAlive() && candidateToInspect.worldNPC.GetWorldOrganization() == this && candidateToInspect.birthTime < birthTime) {
                birthTime = candidateToInspect.birthTime;
                newHead = candidateToInspect.worldNPC;
            }
        } else {
            // Descending goes through the lineage member of a couple, so children are taken from
            // the side that belongs to this family.
            BaseNPC mom = null;
            // npc itself is preferred when it is in the lineage; the partner is only considered
            // while npc is alive, and the latest partner otherwise.
            if (npc.IsDirectLineageMember(this.baseOrganization)) {
                mom = npc;
            } else if (npc.IsAlive() && npc.worldNPC.GetPartner() != null && npc.worldNPC.GetPartner().baseNPC.IsDirectLineageMember(this.baseOrganization)) {
                mom = npc.worldNPC.GetPartner().baseNPC;
            } else if (npc.GetLatestPartner() != null && npc.GetLatestPartner().IsDirectLineageMember(this.baseOrganization)) {
                mom = npc.GetLatestPartner();
            }
            
            // With no lineage member in the couple, this branch ends without candidates.
            if (mom != null) {
                foreach (var child in mom.children) {
                    FindOldestInSuccession(child, ref newHead, ref birthTime, level - 1, checkPartner);
                }
            }
        }
    }
    #endregion
    
    #region FLAGS
    /// <summary>
    /// True when the Settlement owns the organization; this includes the ruling Demesne as well as
    /// other settlement-owned organizations.
    /// </summary>
    public bool IsControlledOrOwnedByPlayer() {
        return this.organizationOwner == OrganizationOwner.Settlement;
    }

    public OrganizationOwner GetOrganizationOwner() {
        return this.organizationOwner;
    }

    public OrganizationType GetOrganizationType() {
        return organizationType;
    }

    public string GetOrganizationName() {
        return this.organizationName;
    }

    public NPCProfessionName GetFamilyProfession() {
        return familyProfession;
    }

    public uint GetLastSetOrganizationOwnerTimestamp() {
        return this.lastSetOrganizationOwnerTimestamp;
    }
    
    /// <summary>
    /// Changes the owner, stamps the time and resets goals on the map side. Events fire only when
    /// the owner actually changed, but goal resets and relationship creation run on every call.
    /// </summary>
    public void SetOrganizationOwner(OrganizationOwner newController)
    {
        // The old control state is captured before the assignment so the transition can be
        // detected.
        var wasPlayerControlled = IsControlledOrOwnedByPlayer();
        var oldController = this.organizationOwner;
        this.organizationOwner = newController; 
        // The timestamp is updated even when the new owner equals the old one.
        this.lastSetOrganizationOwnerTimestamp = GameManager.instance.GetWorldTime();
        
        var isPlayerControlled = IsControlledOrOwnedByPlayer();
        
        // Only the change from player-controlled to not player-controlled converts tenures into
        // contracts; gaining control does nothing extra here.
        if (wasPlayerControlled && !isPlayerControlled) {
            this.activeOrganization?.RemoveTenuresAndConvertOwnershipToContracts();
        }
        
        // Family goals and NPC goals are reset on every call, so a repeated call with the same
        // owner still interrupts the current AI activities.
        this.activeOrganization?.ResetFamilyGoals();
        this.activeOrganization?.ResetGoalAndActivitiesForNPCs();
        if (this.activeOrganization != null) {
            // The map-side event fires before the world-side one, and only when an
            // ActiveOrganization exists.
            if (oldController != newController) {
                NPCManager.instance.OnActiveOrganizationOwnerChanged.Invoke(this.activeOrganization, oldController, newController);    
            }
        }
        // An organization that has just become Settlement-owned gets its relationships created
        // here; existing ones are kept.
        InitializeOrganizationRelationships();
        
        if (oldController != newController) {
            NPCManager.instance.OnWorldOrganizationOwnerChanged.Invoke(this);
        }
    }
    #endregion

    #region FamilyInfo

    public bool IsRulingOrganizationOrArtisanFamily() {
        return IsArtisanFamilyBusiness() || IsRulingOrganization();
    }

    public bool IsRulingArtisanOrNoble() {
        return IsArtisanFamilyBusiness() || IsRulingOrganization() || IsNobleFamily();
    }

    public bool IsFamilyBusiness() {
        return this.organizationType == OrganizationType.FamilyBusiness;
    }

    public bool IsNobleFamily()
    {
        return this.organizationType == OrganizationType.NobleHouse;
    }

    public bool IsRoyalFamily() {
        return this.organizationType == OrganizationType.RoyalFamily;
    }

    public bool IsArtisanFamilyBusiness() {
        return this.organizationType == OrganizationType.FamilyBusiness && FamilyProfessionIsArtisan();
    }

    /// <summary>
    /// Only a Settlement-owned Demesne counts as ruling. A Demesne with another owner does not.
    /// </summary>
    public bool IsRulingOrganization() {
        return this.organizationOwner == OrganizationOwner.Settlement && this.organizationType == OrganizationType.Demesne;            
    }

    /// <summary>
    /// Settlement-owned organizations other than the ruling one.
    /// </summary>
    public bool IsControlledByPlayer() {
        return this.IsControlledOrOwnedByPlayer() && this.IsRulingOrganization() == false;
    }

    /// <summary>
    /// Classifies the family profession through NPCManager; Artisan is the only class treated as
    /// artisan.
    /// </summary>
    private bool FamilyProfessionIsArtisan() {
        return NPCManager.instance.GetClassTypeFromFamilyProfession(this.familyProfession) == SocialClassType.Artisan;
    }
    #endregion

    #region RELATIONSHIP
    /// <summary>
    /// Relationship with the ruling organization on a normalized scale. It falls back to 0.5 when
    /// there is no ruling organization or no relationship with it.
    /// </summary>
    public float GetFamilyRulerRelationshipNormalized() {
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        if (rulingWorldOrganization != null) {
            if (this.organizationRelationships.TryGetValue(rulingWorldOrganization, out var relationship)) {
                return relationship.GetRelationshipValueNormalized();
            }
        }

        // 0.5 is the normalized fallback, while the standard-scale getters fall back to 0.
        return 0.5f;
    }

    public float GetFamilyRulerRelationshipStandard() {
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        if (rulingWorldOrganization != null) {
            if (this.organizationRelationships.TryGetValue(rulingWorldOrganization, out var relationship)) {
                return relationship.GetRelationshipValue();
            }
        }

        return 0f;
    }

    /// <summary>
    /// A missing relationship reads as 0 instead of being created.
    /// </summary>
    public float GetFamilyRelationshipStandard(WorldOrganization otherActiveOrganization) {
        if (this.organizationRelationships.TryGetValue(otherActiveOrganization, out var relationship)) {
            return relationship.GetRelationshipValue();
        }

        return 0f;
    }

    /// <summary>
    /// Unlike the ruler variant, a missing relationship gives 0, not 0.5, on the normalized scale.
    /// </summary>
    public float GetFamilyRelationshipNormalized(WorldOrganization otherActiveOrganization) {
        if (this.organizationRelationships.TryGetValue(otherActiveOrganization, out var relationship)) {
            return relationship.GetRelationshipValueNormalized();
        }

        return 0f;
    }
    
    /// <summary>
    /// Turns a donation amount into a relationship gain with the ruling organization. For the
    /// clergy, the amount goes to ClergyManager instead. A price of 0 does nothing.
    /// </summary>
    public void AddDonationRelationshipChange(int totalPrice)
    {
        if (totalPrice == 0) {
            return;
        }

        // For example, with totalPrice 500, baseAmountForRelationshipChange 100 and a bonus of
        // 0.01 per base amount, the change is 5 × 0.01 = 0.05.
        float relationshipValueChange = (totalPrice / NPCManager.instance.relationshipData.baseAmountForRelationshipChange) * NPCManager.instance.relationshipData.relationshipDonationBonusPerBaseAmountGold;
        // The clergy branch does not touch organizationRelationships, so the computed value is not
        // used there.
        if (this.baseOrganization.IsClergyOrganization()) {
            ClergyManager.instance.OnDonatedToClergy(totalPrice, PlayerManager.instance.GetActiveRulingOrganization());
        } else {
            // The indexer requires an existing relationship with the ruling organization;
            // otherwise it throws KeyNotFoundException.
            this.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].ChangeValue(relationshipValueChange);
        }
    }

    /// <summary>
    /// Turns a seizure amount into a relationship loss with the ruling organization, scaled by
    /// difficulty and, for clergy or artisans, by an extra multiplier.
    /// </summary>
    public void AddSeizureRelationshipChange(int totalPrice)
    {
        if (totalPrice == 0) {
            return;
        }

        // For example, 500 / 100 = 5, times a bonus of 0.02 and a difficulty multiplier of 1,
        // gives -0.1 before the type multipliers.
        float relationshipValueChange = -(totalPrice / NPCManager.instance.relationshipData.baseAmountForRelationshipChange) * 
                                        NPCManager.instance.relationshipData.relationshipSeizureBonusPerBaseAmountGold *
                                        GameManager.instance.GetDifficultyOptionMultiplier(DifficultyOption.SeizingPenalty);
        if (this.baseOrganization.IsClergyOrganization()) {
            ClergyManager.instance.OnSeizedFromClergy(totalPrice, PlayerManager.instance.GetActiveRulingOrganization());
            // Continuing the example, a clergy multiplier of 2 turns -0.1 into -0.2. ClergyManager
            // is also told about the seizure.
            relationshipValueChange *= ClergyManager.instance.clergyData.clergySeizureMultiplier; //Make it hurt more
            this.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].ChangeValue(relationshipValueChange);
        } else {
            // Artisan family businesses get the noble seizure multiplier; other non-clergy types
            // keep the base loss.
            if (IsArtisanFamilyBusiness()) {
                relationshipValueChange *= NPCManager.instance.relationshipData.relationshipSeizureNobleMultiplier;
            }
            this.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].ChangeValue(relationshipValueChange); //make it hurt more
        }
    }
    
    /// <summary>
    /// Creates any missing default relationships for settlement-owned, noble and royal
    /// organizations. The ruling organization links to the royal family, the clergy, settlement
    /// family businesses and self-owned noble houses. The ContainsKey checks make repeated calls
    /// skip pairs that already exist.
    /// </summary>
    private void InitializeOrganizationRelationships() {
        // Organizations that are not Settlement-owned, noble or royal get no default relationships
        // here.
        if (this.organizationOwner == OrganizationOwner.Settlement || organizationType == OrganizationType.NobleHouse || organizationType == OrganizationType.RoyalFamily) {
            WorldOrganization worldClergyOrganization = ClergyManager.instance.GetWorldClergyFamily();
            WorldOrganization worldRulingOrganization = PlayerManager.instance.GetWorldRulingOrganization();
            WorldOrganization worldRoyalOrganization = RoyaltyManager.instance.royalFamily;
            float defaultClergyRelationship = ClergyManager.instance.clergyData.defaultStartClergyRelationship;
            // With the clergy donation module off, the clergy relationship starts at 1 instead of
            // the configured default.
            if (!GameManager.instance.IsGameModuleActive(GameModuleName.ClergyDonations)) 
            { 
                defaultClergyRelationship = 1f;
            }
                
            // The branches are checked in order and only the first matching type acts; for
            // example, a settlement-owned Demesne reaches the IsRulingOrganization branch because
            // it matches none of the ones before.
            if (baseOrganization.IsClergyOrganization()) {
                if (worldRulingOrganization != null && !organizationRelationships.ContainsKey(worldRulingOrganization)) {
                    NPCManager.instance.CreateOrganizationRelationship(this, worldRulingOrganization).SetValue(defaultClergyRelationship); //setting clergy relationship higher
                }   
            } else if (IsFamilyBusiness()) {
                if (worldRulingOrganization != null && !organizationRelationships.ContainsKey(worldRulingOrganization)) {
                    //Note: All family business start with 0 relationship with ruling organization
                    NPCManager.instance.CreateOrganizationRelationship(this, worldRulingOrganization);
                }
            } else if (IsNobleFamily()) {
                if (worldRulingOrganization != null && !organizationRelationships.ContainsKey(worldRulingOrganization)) {
                    // Noble houses start at a random value in the configured min-max range.
                    NPCManager.instance.CreateOrganizationRelationship(this, worldRulingOrganization).SetValue(MathUtils.RollFromMinMaxVector(NPCManager.instance.npcData.minMaxStartingNobleToRulerRelationshipValue));
                }
            } else if (IsRoyalFamily()) {
                if (worldRulingOrganization != null && !organizationRelationships.ContainsKey(worldRulingOrganization)) {
                    NPCManager.instance.CreateOrganizationRelationship(this, worldRulingOrganization).SetValue(0f);
                }
            } else if (IsRulingOrganization()) {
                //Create relationships with the royal family, the clergy, family businesses and noble families
                if (worldRoyalOrganization != null && !organizationRelationships.ContainsKey(worldRoyalOrganization)) {
                    NPCManager.instance.CreateOrganizationRelationship(this, worldRoyalOrganization).SetValue(0f);
                }
                if (worldClergyOrganization != null && !organizationRelationships.ContainsKey(worldClergyOrganization)) {
                    NPCManager.instance.CreateOrganizationRelationship(this, worldClergyOrganization).SetValue(defaultClergyRelationship);
                }

                // Family businesses keep whatever value CreateOrganizationRelationship gives them;
                // no SetValue is applied.
                foreach (WorldOrganization familyBusinesses in NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Settlement, OrganizationType.FamilyBusiness)) {
                    if (!organizationRelationships.ContainsKey(familyBusinesses)) {
                        NPCManager.instance.CreateOrganizationRelationship(this, familyBusinesses);       
                    }
                }
            
            
                // Only noble houses owned by themselves are linked; each gets its own random start
                // value.
                foreach (WorldOrganization nobleFamily in NPCManager.instance.worldOrganizationDB.GetAllOrganizationsOfOwnerAndType(OrganizationOwner.Self, OrganizationType.NobleHouse)) {
                    if (!organizationRelationships.ContainsKey(nobleFamily)) {
                        NPCManager.instance.CreateOrganizationRelationship(this, nobleFamily).SetValue(MathUtils.RollFromMinMaxVector(NPCManager.instance.npcData.minMaxStartingNobleToRulerRelationshipValue));   
                    }
                }
            }

        }
    }

    /// <summary>
    /// Applies a change to the relationship with another organization and creates the relationship
    /// when it does not exist yet. Changing the relationship with itself is logged and ignored.
    /// </summary>
    public void ChangeRelationship(WorldOrganization otherActiveOrganization, float relationshipChange) {
        if (otherActiveOrganization == this) {
            Logger.LogAllError("Trying to change relationship for same organization");
            return;
        }
        
        OrganizationRelationship relationship;
        // A new relationship starts from whatever CreateOrganizationRelationship sets, and the
        // change is added to that.
        if (!this.organizationRelationships.TryGetValue(otherActiveOrganization, out relationship)) {
            relationship = NPCManager.instance.CreateOrganizationRelationship(this, otherActiveOrganization);
        }
    
        relationship.ChangeValue(relationshipChange);
    }
    
    /// <summary>
    /// True when any member originally comes from the given base organization, for example a spouse
    /// who married in from it.
    /// </summary>
    public bool HasMemberOfFamily(BaseOrganization otherActiveOrganization) {
        foreach (var familyMember in this.familyMembers) {
            if (familyMember.baseNPC.GetOriginOrganization() == otherActiveOrganization) {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Falls back to the organization name when the head position is vacant.
    /// </summary>
    public string GetFamilyHeadFullName() {
        if (this.headOfOrganization != null) {
            return this.headOfOrganization.baseNPC.GetFullNameWithTitle();
        }

        return this.organizationName;
    }

    public bool HasRelationship(WorldOrganization otherActiveOrganization) {
        return this.organizationRelationships.ContainsKey(otherActiveOrganization);
    }
    #endregion

    public bool HasActiveOrganization() {
        return this.activeOrganization != null;
    }

    /// <summary>
    /// Keeps both sides of the link in step. Passing null clears the old base's back-link, so
    /// this.baseOrganization must not already be null in that case.
    /// </summary>
    public void SetBaseOrganization(BaseOrganization baseOrganization) {
        if (baseOrganization == null) {
            // The old base loses its back-link before the field is overwritten.
            this.baseOrganization.worldOrganization = null;
        } else {
            baseOrganization.worldOrganization = this;
        }
        
        this.baseOrganization = baseOrganization;
    }

    #region Marriage

    /// <summary>
    /// A declined request costs a fixed 0.2 of relationship.
    /// </summary>
    public void OnMarriageRequestDeclined(WorldOrganization otherWorldOrganization) {
        this.ChangeRelationship(otherWorldOrganization, -0.2f);
    }

    /// <summary>
    /// Decides how this family answers a marriage request from the ruling family. The checks run in
    /// order: ruling wealth, organization relationship, personal preference, then a random roll
    /// weighted by the normalized relationship. Every failed check costs the minor penalty. On
    /// success, a counter offer is built and stored.
    /// </summary>
    public MarriageRequestResponse OnRulingFamilyRequestedMarriage(WorldNPC rulingFamilyNPC, WorldNPC thisFamilyNPC, out MarriageCounterOffer marriageCounterOffer) {
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        int rulingWealth = rulingWorldOrganization.GetTotalLastDayWealth();

        marriageCounterOffer = null;
        // The timestamp is set before any check, so the request cooldown starts even when the
        // request is rejected.
        this.lastMarriageOfferTimestamp = GameManager.instance.GetWorldTime();
        
        
        
        //First, if the ruling family is poor, decline
        OrganizationRelationship organizationRelationship = this.organizationRelationships[rulingWorldOrganization];
        // Wealth is compared against the ruling organization's last market-update total.
        if (rulingWealth < NPCManager.instance.relationshipData.marriageProposalWealthThreshold) {
            organizationRelationship.ChangeValue(-NPCManager.instance.relationshipData.failedNegotationRelationshipPenaltyMinor);
            return MarriageRequestResponse.PoorFamily;
        }
        
        //second, if we have a negative relationship, decline
        if (organizationRelationship.GetRelationshipValue() < 0f) {
            // Any relationship below 0 rejects the request, regardless of wealth.
            organizationRelationship.ChangeValue(-NPCManager.instance.relationshipData.failedNegotationRelationshipPenaltyMinor);
            return MarriageRequestResponse.BadFamilyRelationship;
        }
        
        //thirdly If, we don't fit our partner's preferences, don't bother check out
        PersonalRelationship personalRelationship;
        // A personal relationship is created on the spot when the two NPCs have none, so the
        // preference check always has one to test.
        if (!thisFamilyNPC.baseNPC.personalRelationships.GetDictionary().TryGetValue(rulingFamilyNPC.baseNPC, out personalRelationship)) {
            personalRelationship = NPCManager.instance.CreatePersonalRelationship(rulingFamilyNPC, thisFamilyNPC);
        }

        // The personal relationship decides whether the pair fits each other's preferences.
        if (!personalRelationship.SatisfiesPreference()) {
            organizationRelationship.ChangeValue(-NPCManager.instance.relationshipData.failedNegotationRelationshipPenaltyMinor);
            return MarriageRequestResponse.Unattractive;
        }
        
        //extrapolate wealth to relationship
        if (UnityEngine.Random.Range(0f, 1f) <= organizationRelationship.GetRelationshipValueNormalized()) { //accept proposal and make offer
           
            // The roll passes when a value from Range(0, 1) is at most the normalized
            // relationship; for example, 0.7 accepts about 70% of requests that reach this point.
            MarriageRequestResponse response = CreateMarriageCounterOffer(out marriageCounterOffer, rulingFamilyNPC, thisFamilyNPC);
            if (response == MarriageRequestResponse.NothingToOffer) { //Make offer, but I have no children to exchange, fail and decrease
                organizationRelationship.ChangeValue(-NPCManager.instance.relationshipData.failedNegotationRelationshipPenaltyMajor);
                return response;
            }

            return response;
        }
        
        //rolled too low, reject the offer
        organizationRelationship.ChangeValue(-NPCManager.instance.relationshipData.failedNegotationRelationshipPenaltyMinor);
        // A failed roll costs the minor penalty, the same as the earlier rejections.
        return MarriageRequestResponse.OfferRejected;
    }

    /// <summary>
    /// Mutual check: B must be of a gender A likes, and A must be of a gender B likes. For example,
    /// a male A and a female B need B.likeMale and A.likeFemale to both be true.
    /// </summary>
    private bool SatisfiesPreference(WorldNPC npcA, WorldNPC npcB) {
        //get the npcA's wish, and see if we, npcB, fits that wish
        bool aWishForB = npcA.baseNPC.gender == Gender.Male ? npcB.baseNPC.likeMale : npcB.baseNPC.likeFemale;
        if (aWishForB) {
            return npcB.baseNPC.gender == Gender.Male ? npcA.baseNPC.likeMale : npcA.baseNPC.likeFemale;
        }
        
        return false;
    }
    
    /// <summary>
    /// Builds the counter offer from the initial pair and stores it as the standing offer. When the
    /// ruling family's share of wealth is at least this family's share, there is an 80% roll to add
    /// a second pair.
    /// </summary>
    private MarriageRequestResponse CreateMarriageCounterOffer(out MarriageCounterOffer marriageCounterOffer, WorldNPC rulingFamilyNPC, WorldNPC ourFamilyNPC) {
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        int rulingWealth = rulingWorldOrganization.GetTotalLastDayWealth();
        int ourWealth = this.totalLastDayFamilyWealth;
        
        // Both sides use the same percentage, so the comparison below is a wealth comparison in
        // rounded units.
        int potentialOfferValueRuling = Mathf.RoundToInt(rulingWealth * NPCManager.instance.relationshipData.marriagePercentageCost);
        int potentialOfferValueOur = Mathf.RoundToInt(ourWealth * NPCManager.instance.relationshipData.marriagePercentageCost);

        (WorldNPC, WorldNPC) extraOffer = (null, null);
        // For example, ruling wealth 10000 and our wealth 4000 with a 0.1 percentage give 1000
        // against 400, so the extra pair is tried.
        if (potentialOfferValueRuling >= potentialOfferValueOur) {
            //ruling family has at least as much wealth as we do, possibly make an extra offer
            if (UnityEngine.Random.Range(0f,1f) <= 0.8f) {
                extraOffer = TryFindExtraMarriageForRequest(rulingFamilyNPC, ourFamilyNPC, rulingWorldOrganization);   
            }
        }
        
        // The extra fields stay null when no extra pair was found or tried.
        marriageCounterOffer = new MarriageCounterOffer {
            initialRulingFamilyNPC = rulingFamilyNPC,
            initialOurFamilyNPC = ourFamilyNPC,
            extraRulingFamilyNPC = extraOffer.Item1,
            extraOurFamilyNPC = extraOffer.Item2
        };
        // The offer is kept until it is accepted or declined, and it is saved in the meantime.
        this.standingCounterOffer = marriageCounterOffer;
        
        return MarriageRequestResponse.Accept;
    }

    /// <summary>
    /// Looks for one more compatible pair between the two families, leaving out the initial pair,
    /// members with a partner and young members. Both lists are shuffled, so the pair found is
    /// random among the valid ones. Returns (null, null) when no pair fits.
    /// </summary>
    private (WorldNPC, WorldNPC) TryFindExtraMarriageForRequest(WorldNPC rulingFamilyNPC, WorldNPC ourFamilyNPC, WorldOrganization rulingWorldOrganization) {
        List<WorldNPC> ourMarriagableFamilyMembers = new List<WorldNPC>(this.familyMembers);
        // The ruling side's candidates are the members of its first Ruler work group, which
        // therefore has to exist.
        List<WorldNPC> rulingMarriagableFamilyMembers = new List<WorldNPC>(rulingWorldOrganization.GetWorkGroups()[WorkGroupName.Ruler][0].GetMembers());
        ourMarriagableFamilyMembers.Remove(ourFamilyNPC);
        rulingMarriagableFamilyMembers.Remove(rulingFamilyNPC);
        // The helper edits the lists in place, so it is applied to the copies built above and not
        // to the real member lists.
        this.CleanMembersForUnavailable(ourMarriagableFamilyMembers);
        this.CleanMembersForUnavailable(rulingMarriagableFamilyMembers);
        
        // Shuffling both lists means the first valid pair found is not biased towards list order.
        Utils.RandomizeList(ourMarriagableFamilyMembers);
        Utils.RandomizeList(rulingMarriagableFamilyMembers);

        // The relationship is read from the ruling NPC's side.
        foreach (var rulingNPC in rulingMarriagableFamilyMembers) {
            Dictionary<BaseNPC, PersonalRelationship> relationships = rulingNPC.baseNPC.personalRelationships.GetDictionary();
            foreach (var ourNPC in ourMarriagableFamilyMembers) {
                if (!relationships.TryGetValue(ourNPC.baseNPC, out var relationship)) {
                    relationship = NPCManager.instance.CreatePersonalRelationship(rulingNPC, ourNPC); //Create it on the fly if it has not been created yet
                }
                
                // The pair needs a non-negative personal relationship and a mutual preference
                // match.
                if (relationship.GetRelationshipValue() >= 0f && relationship.SatisfiesPreference()) {
                    return (rulingNPC, ourNPC);
                }
            }
        }

        return (null, null);
    }

    /// <summary>
    /// Removes, in place, members who already have a partner or who are in the Young age group.
    /// </summary>
    private void CleanMembersForUnavailable(List<WorldNPC> familyMembers) {
        for (int i = 0; i < familyMembers.Count; i++) {
            // For example, in [A, B, C] with B partnered, B is removed and C moves to index 1.
            if (familyMembers[i].GetPartner() != null || familyMembers[i].ageGroup == NPCAgeGroup.Young) {
                familyMembers.RemoveAt(i);
                // The index steps back after RemoveAt so the element that moved into this slot is
                // checked as well.
                i--;
            }
        }
    }

    /// <summary>
    /// Declining costs the major penalty and drops the standing offer.
    /// </summary>
    public void DeclineMarriageOffer() {
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();

        this.ChangeRelationship(rulingWorldOrganization, -NPCManager.instance.relationshipData.failedNegotationRelationshipPenaltyMajor);
    
        this.standingCounterOffer = null;
    }

    /// <summary>
    /// Carries out the standing offer: marries the initial pair, with our member moving to the
    /// ruling family, and optionally the extra pair, with the ruling member moving here. It then
    /// spreads relationship effects to other organizations, rewards the ruling relationship and
    /// clears the offer.
    /// </summary>
    public void AcceptMarriageOffer() {
        if (this.standingCounterOffer == null) {
            Logger.LogAllError("Counter offer was nullified");
            return;
        }
        
        WorldOrganization rulingWorldOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        if (rulingWorldOrganization == null) {
            return;
        }

        // Our NPC is passed as partnerA from this organization, so our NPC is the one who moves to
        // the ruling family.
        WorldOrganization.GetMarriedWithNoble(this.standingCounterOffer.initialOurFamilyNPC, this.standingCounterOffer.initialRulingFamilyNPC, this, rulingWorldOrganization);
        NPCManager.instance.SpawnVillagersAtBorderWithDelay(new List<WorldNPC>(){this.standingCounterOffer.initialOurFamilyNPC});
        if (this.standingCounterOffer.extraOurFamilyNPC != null) {
            // The arguments are reversed for the extra pair, so the ruling family's member moves
            // into this family.
            GetMarriedWithNoble(this.standingCounterOffer.extraRulingFamilyNPC, this.standingCounterOffer.extraOurFamilyNPC, rulingWorldOrganization, this);
        }

        //Increase relationship when the done a successful marriage deal
        WorldOrganization rulingOrganization = PlayerManager.instance.GetWorldRulingOrganization();
        // Each other organization this family has a relationship with shifts its relationship with
        // the ruler by the same sign. For example, a value of 0.5 with an impact of 0.2 gives the
        // ruler +0.1 with that organization, and -0.5 gives -0.1.
        foreach (var key in this.organizationRelationships) {
            if (key.Key != rulingOrganization) {
                float otherRelationship = key.Value.GetRelationshipValue();
                // ChangeRelationship creates the ruler's relationship with that organization if it
                // does not exist yet.
                rulingOrganization.ChangeRelationship(key.Key, otherRelationship * NPCManager.instance.relationshipData.impactOnOtherNobleFamilies);
            }
        }
        
        // The success bonus is applied after the spread, on the ruler-to-this relationship.
        rulingOrganization.ChangeRelationship(this, NPCManager.instance.relationshipData.successNegotationRelationshipBonus);

        this.standingCounterOffer = null;

        Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.MarriageDealMade, 1);
    }

    /// <summary>
    /// A proposal is allowed when the cooldown since the last request has passed and either the
    /// NobleInfluence module is off or the ruler relationship is above the configured threshold.
    /// </summary>
    public bool CanBeProposedWithMarriage() {
        uint currentTimestamp = GameManager.instance.GetWorldTime();
        // The module is tested as a bit flag in activeGameModules.
        return ((GameManager.instance.activeGameModules & GameModuleName.NobleInfluence) == 0 
               || this.GetFamilyRulerRelationshipStandard() > NPCManager.instance.npcData.proposeMarriageRThreshold) && 
               WorldTime.TimestampIsDeltaTimeAgo(currentTimestamp, this.lastMarriageOfferTimestamp, NPCManager.instance.relationshipData.marriageRequestCooldownSeconds);
    }

    /// <summary>
    /// Remaining cooldown seconds, measured from the last marriage request timestamp.
    /// </summary>
    public uint GetRemainingTimeForMarriageProposal() {
        return WorldTime.GetRemainingTimeOnCooldown(GameManager.instance.GetWorldTime(), this.lastMarriageOfferTimestamp, NPCManager.instance.relationshipData.marriageRequestCooldownSeconds);
    }
    
    /// <summary>
    /// Marries two NPCs and, when they come from different organizations, moves one into the
    /// destination organization. The mover's work group category and hierarchy type are copied from
    /// the partner who stays before re-adding. The function then keeps any important-person role
    /// valid, grants the destination family profession and fires the engagement and marriage
    /// events.
    /// </summary>
    public static void GetMarriedWithNoble(WorldNPC partnerA, WorldNPC partnerB, WorldOrganization fromWorldOrganizationA, WorldOrganization toWorldOrganizationB) 
    {
        if (fromWorldOrganizationA != toWorldOrganizationB) {
            // The mover is the partner who is not already in the destination, so passing the
            // partners in either order gives the same move.
            WorldNPC worldNPCToMove = partnerA.GetWorldOrganization() == toWorldOrganizationB ? partnerB : partnerA;
            WorldNPC remainingNPC = worldNPCToMove == partnerA ? partnerB : partnerA;
            // This is computed before the move, while the mover still belongs to the noble family.
            bool changeVisitStatus = worldNPCToMove.GetWorldOrganization().IsNobleFamily() && toWorldOrganizationB.IsRulingOrganization();
            // RemoveMember can mark the source organization for destruction if the mover was its
            // last member, unless the source is the ruling organization.
            fromWorldOrganizationA.RemoveMember(worldNPCToMove);
            
            //set workgroup category before adding to family for correct group placement
            worldNPCToMove.baseNPC.SetWorkGroupCategory(remainingNPC.baseNPC.GetWorkGroupCategory());
            worldNPCToMove.baseNPC.SetWorkGroupHierarchyType(remainingNPC.baseNPC.GetWorkGroupHierarchyType());

            // AddMember redistributes with the category copied above, so the mover lands in a
            // group that matches their partner's.
            toWorldOrganizationB.AddMember(worldNPCToMove);
            worldNPCToMove.baseNPC.SetMarriedInOrganization(toWorldOrganizationB.baseOrganization);

            //Check to see if it is still suitable for them as important persons
            if (worldNPCToMove.baseNPC.IsImportantPerson()) {
                // When the mover's important-person role no longer fits the new group, assigning
                // it again places them in a fitting group.
                if (!ImportantPersonManager.instance.ValidateImportantPersonAssignment(worldNPCToMove, worldNPCToMove.baseNPC.GetImportantPersonType(), worldNPCToMove.GetAssignedWorkGroup())) { //If not, reassign them, this will auto place them in a new fitting group
                    ImportantPersonManager.instance.AssignImportantPerson(worldNPCToMove, worldNPCToMove.baseNPC.GetImportantPersonType());
                }
            }
            
            // The mover gains the destination family's profession at level 1.
            worldNPCToMove.AddProfession(NPCManager.instance.CreateNPCProfession(toWorldOrganizationB.familyProfession, 1));

            // A noble moving into the ruling family who is currently on the map is respawned at
            // the map entry with a delay of 750; if no entry point is found, this step is skipped.
            if (changeVisitStatus && worldNPCToMove.activeNPC != null && WorldManager.instance.GetMapEntryPoint(out Vector3Int pointOfEntry)) {
                NPCManager.instance.SpawnVillagersAtBorderWithDelay(new List<WorldNPC>(){ worldNPCToMove }, pointOfEntry, 750);
            }
        }
        
        // partnerA must already have a personal relationship entry for partnerB, or the indexer
        // throws KeyNotFoundException.
        partnerA.personalRelationships.GetDictionary()[partnerB.baseNPC].SetMarried();

        NPCManager.instance.OnWorldNPCEngaged.Invoke(partnerA);
        NPCManager.instance.OnWorldNPCEngaged.Invoke(partnerB);
        // The married-out and married-in events fire even when both organizations are the same.
        NPCManager.instance.OnNPCMarriedOut.Invoke(fromWorldOrganizationA);
        NPCManager.instance.OnNPCMarriedIn.Invoke(toWorldOrganizationB);
    }

    private void OpenMarriageRequested() {
        
    }
    #endregion
    
    #region WEALTH
    /// <summary>
    /// Positive when wealth rose between the last two market updates.
    /// </summary>
    public int GetWealthLastDayDifference() {
        return totalLastDayFamilyWealth - totalLastLastDayFamilyWealth;
    }
    
    public int GetTotalLastDayWealth() {
        return totalLastDayFamilyWealth;
    }
    
    /// <summary>
    /// Runs every minute for noble families that are being hosted in a villa. Before arrival, it
    /// spawns the family once the travel days have passed. During the visit, it ends the stay on
    /// any unmet need or when the hosting time runs out.
    /// </summary>
    public void OnMinuteTick(uint minute, uint minutesPassed) {
        if (IsNobleFamily() && this.hostedInVilla != null) {
            if (HasActiveOrganization()) {
                // Seconds left in the visit, in floats. For example, 2 travel days and half a year
                // at 8 days per year give (2 + 4) × 86400 = 518400 seconds after the hosting
                // timestamp.
                float visitTime = (this.hostedInVillaTimestamp + 
                                    (NPCManager.instance.npcData.daysToArriveForHosting + NPCManager.instance.npcData.nobleHostingLengthInYears * WorldTime.daysInYear) * 
                                    (24f * 60f * 60f)
                                  ) - GameManager.instance.GetWorldTime();
                bool end = false;
                
                // Any member with deprivation above 0 in eating, sleeping or temperature marks the
                // matching flag and ends the visit early.
                foreach (var member in this.activeOrganization.GetActiveMembers()) {
                    if (member.AIAgent.needs[Needs.AgentNeedName.Eat].GetDeprivationValue() > 0f) {
                        this.hostingImpact.badMeal = true;
                        this.hostingImpact.endedEarly = true;
                        end = true;
                    }
                    if (member.AIAgent.needs[Needs.AgentNeedName.Sleep].GetDeprivationValue() > 0f) {
                        this.hostingImpact.badBed = true;
                        this.hostingImpact.endedEarly = true;
                        end = true;
                    }
                    if (member.AIAgent.needs[Needs.AgentNeedName.StableTemperature].GetDeprivationValue() > 0f) {
                        this.hostingImpact.badTemperature = true;
                        this.hostingImpact.endedEarly = true;
                        end = true;
                    }
                }

                // The visit ends on the same tick that a need fails or the time runs out.
                if (end || visitTime <= 0f) {
                    EndNobleFamilyVisit();
                }
            } else {
                // Until arrival, the family is not on the map; it spawns once the travel days
                // (days × 86400 seconds) have passed since hosting began.
                if ((this.hostedInVillaTimestamp + (NPCManager.instance.npcData.daysToArriveForHosting * (24f * 60f * 60f))) - GameManager.instance.GetWorldTime() <= 0f) {
                    //spawn in the noble people
                    if (WorldManager.instance.GetMapEntryPoint(out var pointOfEntry)) {
                        // Without a map entry point nothing happens, and the check repeats on the
                        // next minute tick.
                        NPCManager.instance.SpawnFamilyAtBorderWithDelay(this, pointOfEntry, false);
                        NPCManager.instance.CreateFirstTimeSpawnResourcesForOrganization(this);
                        //prepare to send notification
                        WorldOrganizationNotificationContextData notificationContext = new WorldOrganizationNotificationContextData();
                        notificationContext.SetWorldOrganization(this);
                        // The hosting flags are reset on arrival, so only this visit's problems
                        // count.
                        this.hostingImpact = new HostingImpactFlags(); //clear 
                        StructureBehavior.BedBehavior.RearrangeBedOwnership(PlayerManager.instance.GetActiveRulingOrganization());
                        NotificationManager.instance.TriggerNotification(NotificationName.NobleFamilyArrivedForVisit, NotificationContextTypeName.Default, notificationContext);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Ends a hosting visit. It frees the villa's beds, scores the villa's beauty, unlinks the
    /// villa and the family from each other, and applies the combined relationship change to the
    /// ruler. A notification is sent only when the family is on the map. hostedInVilla must be set
    /// when this is called.
    /// </summary>
    public void EndNobleFamilyVisit() {
        // Owners are cleared on every bed in the villa's zone.
        foreach (StructureBehavior.BedBehavior unownedBed in this.hostedInVilla.GetParentZone().bedBehaviors) {
            unownedBed.ClearOwners();
        }
        
        // An average beauty below 2 counts as an ugly villa.
        this.hostingImpact.uglyVilla = this.hostedInVilla.GetAverageBeautyValue() < 2f;
        this.hostedInVilla.invitedOrganization = null;
        this.hostedInVilla = null;

        NobleHostingContextData notificationContext = new NobleHostingContextData();
        notificationContext.SetWorldOrganization(this);
        notificationContext.badMeal = this.hostingImpact.badMeal;
        notificationContext.badBed = this.hostingImpact.badBed;
        notificationContext.badTemperature = this.hostingImpact.badTemperature;
        notificationContext.uglyVilla = this.hostingImpact.uglyVilla;
        notificationContext.noBishopOrChapel = this.hostingImpact.noBishopOrChapel;
        notificationContext.endedEarly = this.hostingImpact.endedEarly;
        // CalculateChange turns the collected flags into one relationship delta, which is applied
        // to the ruler relationship below.
        notificationContext.change = this.hostingImpact.CalculateChange();
        
        this.ChangeRelationship(PlayerManager.instance.GetWorldRulingOrganization(), notificationContext.change);
        // The relationship still changes when the family is not on the map; only the notification
        // is skipped.
        if (HasActiveOrganization()) { //Did not see the family in question, don't send
            NotificationManager.instance.TriggerNotification(NotificationName.NobleFamilyEndedVisit, NotificationContextTypeName.Default, notificationContext);   
        }
    }
    #endregion
    
    #region UPDATE
    /// <summary>
    /// Morning logic that runs only for noble families: it expires old quests, may create a new
    /// delivery quest, may send a donation, and may use influence to damage royal reputation, which
    /// can end the game.
    /// </summary>
    public void OnMorningTick(uint day, uint daysPassed)
    {
        if (IsNobleFamily()) {
            
            // Quest lifetime converted from days to seconds.
            uint expireInSeconds = (uint)(NPCManager.instance.npcData.questLastsForDays * 24 * 60 * 60);
            int maxQuestsCount = NPCManager.instance.npcData.maxActiveQuests;
            bool generateNewQuest = MathUtils.RollChance(NPCManager.instance.npcData.dailyChanceToGenerateQuest);
            
            //expire
            for (var questIndex = this.availableQuests.Count - 1; questIndex >= 0; questIndex--) {
                // The list is walked from the end, so indices stay valid if marking a quest
                // removes it from availableQuests.
                var quest = this.availableQuests[questIndex];
                if (quest.questType.CanExpire()) {
                    // Only quest types that can expire are checked against the lifetime.
                    if (WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), quest.createdTimestamp, expireInSeconds)) {
                        NPCManager.instance.questDB.MarkItemToBeDestroyed(quest); //Expired   
                    }    
                }
            }

            //generate
            if (this.availableQuests.Count < maxQuestsCount && generateNewQuest) {
                // A new quest is generated only when the daily roll succeeded and the organization
                // is below maxActiveQuests.
                ResourceType resourceType = ResourceType.Undefined;
                // Range with int arguments excludes the upper bound, so the values 0, 1 and 2 each
                // pick one of the three resource types.
                int randomResourceList = UnityEngine.Random.Range(0, 3);
                switch (randomResourceList) {
                    case 0:
                        resourceType = ResourceType.Material;
                        break;
                    case 1:
                        resourceType = ResourceType.Commodity;
                        break;
                    case 2:
                        resourceType = ResourceType.Food;
                        break;
                }

                // Quantity groups 0, 1, 2 and 3 come up with chances of 50%, 25%, 15% and 10%.
                float randomQuantity = UnityEngine.Random.Range(0f, 1f);
                int quantityGroup = 0;
                if (randomQuantity <= 0.5f) {
                    quantityGroup = 0;
                } else if (randomQuantity <= 0.75f) {
                    quantityGroup = 1;
                } else if (randomQuantity <= 0.9f) {
                    quantityGroup = 2;
                } else {
                    quantityGroup = 3;
                }

                // The current season and the previous one are combined as flags, so the quest
                // accepts either season.
                SeasonName requiredSeasons = (GameManager.instance.GetCurrentSeasonName() | WorldTime.GetPreviousSeasonOfYearAsName(GameManager.instance.GetWorldTime()));

                Quest quest = NPCManager.instance.questFactory.CreateNewQuest(QuestTypeName.ResourceDelivery);
                quest.questGiver = this; 
                // The history set starts empty for each quest, so earlier quests do not influence
                // the choice of resource.
                HashSet<ResourceName> historyResourceRequests = new HashSet<ResourceName>();
                ((QuestTypeDelivery)quest.questType).Init(quantityGroup, resourceType, requiredSeasons, ref historyResourceRequests);
                this.availableQuests.Add(quest);
            }
            
            //Donate stuff
            if (organizationRelationships.ContainsKey(PlayerManager.instance.GetWorldRulingOrganization()) &&
                hostedInVilla == null &&
                organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].GetRelationshipValue() >= NPCManager.instance.npcData.nobleDonationThreshold && 
                WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastNobleDonationTimestamp, (uint)(WorldTime.daysInYear * NPCManager.instance.npcData.nobleDonationCooldownInYears * 24f * 60f * 60f)) &&
                MathUtils.RollChance(NPCManager.instance.npcData.dailyChanceForDonation)) {
                // A donation needs all of the following: a relationship with the ruler, no current
                // hosting, a relationship at or above the donation threshold, the cooldown (years
                // × daysInYear × 86400 seconds) elapsed since the last donation, and a successful
                // daily roll.
                SupplyNobleDonation();
            }
            
            //Noble influence on royal reputation
            if ((GameManager.instance.activeGameModules & GameModuleName.NobleInfluence) != 0 && organizationRelationships.ContainsKey(PlayerManager.instance.GetWorldRulingOrganization()) &&
                organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].GetRelationshipValue() <= NPCManager.instance.npcData.nobleUseInfluenceThreshold && 
                WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), lastNobleFamilyInfluenceTimestamp, (uint)(WorldTime.daysInYear * NPCManager.instance.npcData.nobleInfluenceCooldownInYears * 24f * 60f * 60f))) {
                // Influence applies when the NobleInfluence module is on, the relationship with
                // the ruler is at or below the influence threshold, and the influence cooldown has
                // passed. The timestamp is set first, so the cooldown starts at once.
                this.lastNobleFamilyInfluenceTimestamp = GameManager.instance.GetWorldTime();
                RoyaltyManager.instance.ChangeReputation(NPCManager.instance.npcData.nobleInfluenceReputationDamage);

                RelationshipChangeContextData notificationContext = new RelationshipChangeContextData();
                notificationContext.SetInflucenringWorldOrganizationName(this);
                notificationContext.SetWorldOrganizationA(PlayerManager.instance.GetWorldRulingOrganization());
                notificationContext.SetWorldOrganizationB(RoyaltyManager.instance.royalFamily);
                notificationContext.change = NPCManager.instance.npcData.nobleInfluenceReputationDamage;
                
                NotificationManager.instance.TriggerNotification(NotificationName.RoyalReputationInfluenced, NotificationContextTypeName.Default, notificationContext);
                // If the ruler-to-royal relationship reaches -1 or lower, the game ends and the
                // rest of the tick is skipped.
                if (RoyaltyManager.instance.GetRulerToRoyalRelationship() <= -1f) {
                    GameManager.instance.SetGameOver(GameOverTrigger.RoyalRelationship);
                    return;
                }
            }
        }
    }
        
    /// <summary>
    /// Daily growth step for a noble family: adult lineage members without a partner may get one
    /// generated, and those with a partner may get a child. Outside the tutorial, the relationship
    /// with the ruler then drops.
    /// </summary>
    public void NobelFamilyOnDayTick()
    {
        //start with getting the intervals for how long you have time to reproduce.
        //assume the age group boundaries stay the same as at least values might change.

        uint youngMax = NPCManager.instance.GetAdulthoodStartAge();
        // For example, with adulthood at 16 and old age at 50, adultMidPoint is round(16 + 34 ×
        // 0.5) = 33.
        uint adultMax = NPCManager.instance.GetOldStartAge();         
        //this is the threshold where 50% of the NPCs has children, return at counting age only
        int adultMidPoint = Mathf.RoundToInt(youngMax + (float)((adultMax - youngMax) * 0.5));

        // This is the live member list.
        List<WorldNPC> members = this.GetMembers();
        // The index runs down from the count taken at the start, so members appended through
        // AddMember during the loop are not visited this tick.
        for (int i = members.Count - 1; i >= 0; i--) {
            WorldNPC npc = members[i];
            // Only members of the direct lineage grow the family; members who married in are
            // skipped.
            if (npc.baseNPC.IsDirectLineageMember(this.baseOrganization)) {
                uint ageInYears = npc.baseNPC.GetAgeInYears();
                // Members at or below the adulthood age do nothing. The strict comparison also
                // keeps the unsigned subtraction below from going negative.
                if (ageInYears > youngMax) {
                    // A missing partner is handled first; children are only rolled for members who
                    // have one.
                    if (npc.GetPartner() == null) {
                        //Waiting for a partner
                        //We want to start this process early, and have chance go roughly out in the middle. So we remap this value between youngMax and adultMidPoint
                        //at youngMax and below we get 0, at adultMidPoint we get 1
                        float chance = Mathf.Clamp01((ageInYears - youngMax) / ((float)adultMidPoint - youngMax));
                        // The yearly chance rises linearly from 0 at adulthood to 1 at
                        // adultMidPoint. In the example, age 24 gives 8 / 17 ≈ 0.47.
                        if (chance < 1f) { //only run nth root if it is under 1, e.g not at adultMidPoint
                            // The daily chance is 1 - (1 - yearly)^(1/daysInYear), so the daily
                            // rolls over a whole year add up to the yearly chance. A chance of 1
                            // is left as is and always succeeds.
                            chance = 1f - MathUtils.NthRoot(1f - chance, WorldTime.daysInYear); //nth root as chance stacks over nth days
                        }
                        if (MathUtils.RollChance(chance)) {
                            NPCManager.instance.npcFactory.GeneratePartnerForNobleMember(npc);
                        }
                    } else { //Waiting for kids
                        // The child count is taken before any child is generated this tick.
                        int numberOfChildren = npc.baseNPC.children.Count;
                        // A yearly chance of 3 divided by the adult span; in the example, 3 / 34 ≈
                        // 0.088 per year before the daily conversion below.
                        float chance = 3f / ((float)adultMax - youngMax);
                        if (chance < 1f) { //only run nth root if it is under 1, e.g not at adultMidPoint
                            // As in the partner branch above, the daysInYear-th root of the miss
                            // chance turns the yearly value into a daily chance.
                            chance = 1f - MathUtils.NthRoot(1f - chance, WorldTime.daysInYear); //nth root as chance stacks over nth days
                        }

                        // Old members may only have a child while they have none yet.
                        if (npc.baseNPC.ageGroup != NPCAgeGroup.Old || numberOfChildren == 0) { //no children allowed past old age start
                            // No more than four children per lineage member.
                            if (numberOfChildren < 4 && MathUtils.RollChance(chance)) {
                                NPCManager.instance.GenerateChildForNobleHouse(npc, npc.GetPartner());
                            }
                        }
                    }
                }
            }
        }
        
        //Reputation
        if (GameManager.instance.gameMode != GameMode.Tutorial) {
            // The loss is -|dailyReputaitonLoss|, so the relationship drops every day whatever the
            // sign of the configured value. The ruler relationship must exist, or the indexer
            // throws KeyNotFoundException.
            this.organizationRelationships[PlayerManager.instance.GetWorldRulingOrganization()].ChangeValue(-1f * Mathf.Abs(NPCManager.instance.npcData.dailyReputaitonLoss));    
        }
        
    }
    
    /// <summary>
    /// Shifts the wealth history and recomputes today's wealth. Active non-noble organizations and
    /// the ruling organization sum their map-side wealth, and noble families get a fixed rich
    /// amount per member. Other cases get 0.
    /// </summary>
    public void OnMarketUpdate() 
    {
        // The old total moves into the older slot before the new total is computed, so the
        // difference compares two consecutive updates.
        totalLastLastDayFamilyWealth = totalLastDayFamilyWealth;
        totalLastDayFamilyWealth = 0;
        
        // Noble families are left out of the active calculation unless they are ruling, so a noble
        // family on the map still uses the fixed amount.
        if (activeOrganization != null && (IsRulingOrganization() || !IsNobleFamily())) 
        { 
            totalLastDayFamilyWealth = activeOrganization.CalculateActiveOrganizationWealth();
        }
        else if (IsNobleFamily()) {
            // This amount equals exactly the Rich threshold for the same member count, so a noble
            // family always classifies as Rich here.
            totalLastDayFamilyWealth = familyMembers.Count * NPCManager.instance.GetWealthClassification(WealthClass.Rich);
        }

        // Wealth class is updated from the value just computed.
        UpdateFamilyWealthStatus();
    }

    /// <summary>
    /// Recomputes the wealth class and tells the map side to update equipment priority, but only
    /// when the class changed.
    /// </summary>
    public void UpdateFamilyWealthStatus() {
        WealthClass cacheWealthClass = wealthClass;
        wealthClass = GetWealthClassStatusByWealth(this.totalLastDayFamilyWealth);

        // An unchanged class skips the equipment update.
        if (wealthClass != cacheWealthClass) {
            if (activeOrganization != null) {
                activeOrganization.UpdateEquipmentPriority();
            }
        }
    }

    /// <summary>
    /// Thresholds scale with the number of members. For example, 4 members with Rich at 100 and
    /// Wealthy at 50 need 400 to be Rich and 200 to be Wealthy, so 250 gives Wealthy.
    /// </summary>
    public WealthClass GetWealthClassStatusByWealth(int wealth) {
        // With no members both thresholds are 0, so any non-negative wealth counts as Rich.
        if (wealth >= familyMembers.Count * NPCManager.instance.GetWealthClassification(WealthClass.Rich)) {
            return WealthClass.Rich;
        }
        
        if (wealth >= familyMembers.Count * NPCManager.instance.GetWealthClassification(WealthClass.Wealthy)) {
            return WealthClass.Wealthy;
        }
        
        return WealthClass.Poor;
    }

    /// <summary>
    /// Rich for ruling families and artisan, wealthy for peasants, and nobles.
    /// Used for expectation wealth towards family member's equipment and consumables
    /// </summary>
    /// <returns></returns>
    public bool IsSubjectivelyWealthy() {
        // Ruling organizations and artisan families only count as wealthy above Wealthy; everyone
        // else counts as wealthy above Poor. The enum values are compared numerically.
        if (IsRulingOrganizationOrArtisanFamily()) {
            return wealthClass > WealthClass.Wealthy;
        }
        
        return wealthClass > WealthClass.Poor;
    }

    /// <summary>
    /// Reflects the last UpdateFamilyWealthStatus call, or the loaded value, where 0 was mapped to
    /// Poor.
    /// </summary>
    public WealthClass GetWealthClass() {
        return wealthClass;
    }
    #endregion

    #region Delivery
    /// <summary>
    /// Adds a delivery once. For the ruling organization, the map side is told to redistribute
    /// deliveries.
    /// </summary>
    public void AddActiveDelivery(Delivery delivery)
    {
        // A duplicate add does nothing and does not trigger the redistribution either.
        if (!activeDeliveries.Contains(delivery)) {
            activeDeliveries.Add(delivery);
            // Only the ruling organization redistributes, and only while it is on the map.
            if (this.IsRulingOrganization()) {
                activeOrganization?.DistributeActiveDeliveries(); 
            }
        }
    }

    #region NobleDonation
    /// <summary>
    /// generates a delivery with some possible materials and possible amount to the ruling organization.
    /// </summary>
    private void SupplyNobleDonation() 
    {
        // The timestamp is set first, so the donation cooldown starts even if no delivery gets
        // spawned.
        this.lastNobleDonationTimestamp = GameManager.instance.GetWorldTime();

        Dictionary<ResourceName, int> resources = new Dictionary<ResourceName, int>();
        
        // Each entry in nobleDonationResources may appear at most once, because Dictionary.Add
        // throws on a repeated resource name.
        foreach (ResourceCostTupleSO resource in NPCManager.instance.npcData.nobleDonationResources) {
            // Money is always included; other resources are each included with their own chance
            // roll.
            if (resource.first.resourceName == ResourceName.Money || MathUtils.RollChance(NPCManager.instance.npcData.chanceToBeIncluded)) {
                float multiple = MathUtils.RollFromMinMaxVector(NPCManager.instance.npcData.minMaxDonationMultiplier);
                // For example, a base of 40 and a rolled multiplier of 0.6 give 24.
                int totalAmount = Mathf.RoundToInt(resource.second * multiple);
                // Amounts that round to 0, such as 1 × 0.3, are raised to 1, so every included
                // resource is sent.
                if (totalAmount == 0) {
                    totalAmount = 1;
                }
                resources.Add(resource.first.resourceName, totalAmount);
            }
        }

        // The delivery goes to the active ruling organization. A null recipient means no
        // notification is sent.
        ActiveOrganization recepient = GameManager.instance.GenerateAndSpawnIncommingDelivery(PlayerManager.instance.GetActiveRulingOrganization(), resources);
        if (recepient != null) {
            ResourceAmountcollectionContextData notificationData = new ResourceAmountcollectionContextData();
            // The notification gets its own copy of the amounts, separate from the dictionary
            // passed to the delivery.
            notificationData.deliveredResources = new Dictionary<ResourceName, int>();
            notificationData.SetSourceOrganization(this);
            foreach (var item in resources) {
                notificationData.deliveredResources.Add(item.Key, item.Value);
            }
            NotificationManager.instance.TriggerNotification(NotificationName.NobleSentDonation, NotificationContextTypeName.Default, notificationData, new List<INotificationTarget>(){recepient});
        }
    }
    #endregion
    
    /// <summary>
    /// Removes a delivery only when it is present. For the ruling organization, the map side is
    /// told to redistribute deliveries.
    /// </summary>
    public void RemoveActiveDelivery(Delivery delivery)
    {
        if (activeDeliveries.Contains(delivery)) {
            activeDeliveries.Remove(delivery);
            if (this.IsRulingOrganization()) {
                activeOrganization?.DistributeActiveDeliveries();    
            }
        }
    }

    /// <summary>
    /// Returns the first custom delivery addressed to the given organization, searching active
    /// deliveries before carried ones. Returns null when there is none.
    /// </summary>
    public Delivery GetCustomDeliveryOfReceiver(WorldOrganization organization) {
        foreach (var delivery in activeDeliveries) {
            if (delivery.deliveryReceiver == organization) {    
                if (delivery.IsCustom()) {
                    return delivery;
                }    
            }
        }
        
        // Carried deliveries are searched only when no active delivery matches.
        foreach (var delivery in carriedDeliveries) {
            if (delivery.deliveryReceiver == organization) {    
                if (delivery.IsCustom()) {
                    return delivery;
                }    
            }
        }

        return null;
    }
    #endregion

    #region Clergy
    private void InitClergyData() {
        
    }
    
    /// <summary>
    /// The clergy save data is created empty.
    /// </summary>
    private NPCFamilyClergySaveData ClergySerialize() {
        var clergySaveData = new NPCFamilyClergySaveData();    
        
        return clergySaveData;
    }
    
    private void ClergyLoadSaveData(NPCFamilyClergySaveData saveData)
    {
        
    }
    
    private void ClergyBindSaveData(NPCFamilyClergySaveData saveData)
    {
       
    }

    private void ClergyAfterLoadingFinished()
    {
        
    }
    
    /// <summary>
    /// Delegates to the base organization, so the same baseOrganization precondition applies.
    /// </summary>
    public bool IsClergyOrganization() {
        return this.baseOrganization.IsClergyOrganization();
    }

    /// <summary>
    /// Clergy placement: the head (bishop) and the current Minister go to the first Ministry group,
    /// members who are not non-novice go to the first Novitiate group, and the rest are ranked for
    /// other groups by profession level and previous group. Anyone left over joins the first Monks
    /// group. The Ministry, Novitiate and Monks names must each have at least one group, or the
    /// indexers throw.
    /// </summary>
    private void RedistributeMembersIntoWorkGroupsForClergy() {
        //reset members
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                workGroup.ClearMembersForRedistribution();
            }
        }

        //make sort item for members to be placed in
        List<WorldNPC> availableFamilyMembers = new List<WorldNPC>();
        // As in the general path, only members released by the clear are placed.
        foreach (var familyMember in this.familyMembers) {
            if (familyMember.GetAssignedWorkGroup() == null) {
                availableFamilyMembers.Add(familyMember);
            }
        }

        List<WorkGroupMemberSortItem> possiblePlacements = new List<WorkGroupMemberSortItem>();
        
        //Position those with specific positions
        WorldNPC bishop = GetBishop();
        // The Minister comes from ImportantPersonManager, not from this organization's member
        // list, and is placed in Ministry whenever one is returned.
        WorldNPC minister = ImportantPersonManager.instance.GetImportantPerson(ImportantPersonType.Minister);
        // The bishop is moved out of any group the clear left them in before joining Ministry, so
        // they hold only one group.
        if (bishop != null) {
            bishop.GetAssignedWorkGroup()?.RemoveMember(bishop);
            // Fixed posts do not check IsFull.
            this.workGroups[WorkGroupName.Ministry][0].AddMember(bishop);
            availableFamilyMembers.Remove(bishop);
        }
        
        // The Minister is handled the same way as the bishop.
        if (minister != null) {
            minister.GetAssignedWorkGroup()?.RemoveMember(minister);
            this.workGroups[WorkGroupName.Ministry][0].AddMember(minister);
            availableFamilyMembers.Remove(minister);
        }
        
        
        //distribute novices to novitiate post
        for (int i = 0; i < availableFamilyMembers.Count; i++) {
            // Members who are not non-novice go straight to the first Novitiate group.
            if (!availableFamilyMembers[i].baseNPC.IsNonNoviceWorkGroupMember()) {
                this.workGroups[WorkGroupName.Novitiate][0].AddMember(availableFamilyMembers[i]);
                // The index steps back after removal so the next member, which has moved into this
                // slot, is not skipped.
                availableFamilyMembers.RemoveAt(i);
                i--;
            }
        }
        
        //make possible placements
        //generate possiblePlacements
        foreach (var familyMember in availableFamilyMembers) { 
            // Ministry, Novitiate and Monks are left out of ranking because they are filled by
            // fixed rules.
            foreach (var itemForGroup in this.workGroups) {
                if (itemForGroup.Key != WorkGroupName.Ministry && itemForGroup.Key != WorkGroupName.Novitiate && itemForGroup.Key != WorkGroupName.Monks) { //Not usable for regular redistribution
                    foreach (var workGroup in itemForGroup.Value) {
                        // Unlike the general path, CanBeAddedToGroup is not called, so every
                        // remaining group is a candidate for every member.
                        int professionLevel = workGroup.GetMemberMaxProfessionLevel(familyMember);
                        possiblePlacements.Add(new WorkGroupMemberSortItem() {
                            professionLevel = professionLevel,
                            npc = familyMember,
                            WorkGroup = workGroup,
                            stay = workGroup == familyMember.GetLastAssignedWorkGroup() ? 1 : 0,
                        });
                    }
                }
            }
        }

        //sort possiblePlacements
        possiblePlacements.Sort(
            (WorkGroupMemberSortItem itemA, WorkGroupMemberSortItem itemB) =>
                itemB.professionLevel != itemA.professionLevel ? itemB.professionLevel - itemA.professionLevel :
                itemB.stay - itemA.stay
        );

        //redistribute
        HashSet<WorldNPC> addedNPCs = new HashSet<WorldNPC>();
        // Entries are sorted in descending order by professionLevel, then by stay. For example,
        // levels 3 and 3 with stay 1 and 0 put the stay-1 entry first. Each member takes their
        // first entry whose group is not full.
        foreach (var placement in possiblePlacements) {
            if (!addedNPCs.Contains(placement.npc)) { //in case we have handled it previously
                //make sure the npc has not handled it due to max sizes
                if (placement.WorkGroup.IsFull()) { //Clergy has to use limited max sizes.
                    // Every clergy group is treated as limited, whether or not its limit can be
                    // adjusted.
                    continue;
                }
                
                placement.WorkGroup.AddMember(placement.npc);
                addedNPCs.Add(placement.npc);
            }
        }
        
        // Members that fit nowhere, because every candidate group was full, go to the first Monks
        // group without a fullness check.
        foreach (var unemployedNPC in availableFamilyMembers) {
            if (!addedNPCs.Contains(unemployedNPC)) {
                this.workGroups[WorkGroupName.Monks][0].AddMember(unemployedNPC);
            }
        }
        
        //set updates
        if (this.activeOrganization != null) {
            // As in the general path, AI goals are reset and the last assignment is recorded only
            // while an ActiveOrganization exists.
            foreach (var member in familyMembers) {
                if (member.ChangedWorkGroup()) {
                    if (member.HasActiveNPC()) {
                        member.activeNPC.AIAgent.ResetGoalAndActivities();
                    }
                }
                
                member.UpdateLastAssignedWorkGroup();
            }
        }
        
        // Each group raises onWorkGroupChanged, as in the general path.
        foreach (var item in this.workGroups) {
            foreach (var workGroup in item.Value) {
                NPCManager.instance.onWorkGroupChanged.Invoke(workGroup);
            }
        }
    }
    
    public bool ShouldClergyMemberPurchaseResources(ActiveNPC npc) {
        // Monks buy resources, and when the first Monks group is empty every clergy member does.
        // The Monks name must have at least one group.
        return (npc.GetAssignedWorkGroupName() == WorkGroupName.Monks || this.workGroups[WorkGroupName.Monks][0].GetMemberCount() == 0);
    }

    /// <summary>
    /// The clergy head is treated as the bishop.
    /// </summary>
    public WorldNPC GetBishop() {
        return GetHeadOfOrganization();
    }
    #endregion
}
