/*
 * Holds one work group of an organization: its members, the subset spawned on the map as active
 * NPCs, a member limit, preferred equipment and preparation flags. Saving turns references into
 * IDs. Loading runs in three passes: LoadSaveData restores plain fields, BindSaveData resolves
 * members and the equipment template, and AfterLoadingFinished hooks soldier groups to the hourly
 * tick. On that tick a soldier group steps from PreparingToLeave through Leaving, Left and
 * Returning back to Default. War deaths, notifications and regrouping through the owning
 * WorldOrganization are decided along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Achievements;
using UnityEngine;

public class WorkGroup : IDBItem, ISerializable, IAgentFilter
{
        /// <summary>
        /// Numeric ID returned by GetNumID, saved as is, and given the SG_ prefix by GetID; the
        /// constructor leaves it at 0.
        /// </summary>
        public int id;
        WorkGroupDefinition workGroupDefinition;
        /// <summary>
        /// Player-chosen name; an empty string makes GetDisplayName fall back to the localized name
        /// of the definition.
        /// </summary>
        private string workGroupName;
        /// <summary>
        /// Member limit, compared in IsFull against the count of members who are not important
        /// persons.
        /// </summary>
        int maxMembersInGroup;
        List<WorldNPC> members;
        /// <summary>
        /// Members currently spawned as ActiveNPC; the war-state checks, the fallback meetup
        /// position and equipment updates read this list rather than members.
        /// </summary>
        List<ActiveNPC> activeMembers;
        /// <summary>
        /// Profession names copied from the definition once, at construction.
        /// </summary>
        List<NPCProfessionName> professions;
        /// <summary>
        /// Guards AfterLoadingFinished so the hour-tick listener is added only once.
        /// </summary>
        bool hasExecutedAfterLoadingFinished = false;

        public RegimentEquipmentTemplate linkedEquipmentTemplate;
        /// <summary>
        /// Wished-for item per slot for members; slots of a linked template override these, and
        /// redistribution scores members by how many of them they already wear.
        /// </summary>
        Dictionary<EquipmentSlot, EquipmentDefinition> preferredEquipments;
        bool isMarkedToBeBlessed;
        bool isMarkedToHaveHorses;
        bool isMarkedToBeWellTrained;
        int individualPayAmount;

        /// <summary>
        /// World time of the last SetStateWithInteractPosition call; the preparing and returning
        /// checks stop waiting one in-game day after it.
        /// </summary>
        uint worldInteractPositionSetTimestmap;
        /// <summary>
        /// World time at which a group that has Left comes back, rolled in CheckForLeaving.
        /// </summary>
        uint returnTimestamp;
        WorkGroupState workGroupState;
        /// <summary>
        /// Meetup tile while preparing or returning, and a map spawn point once the group is
        /// leaving; saved as meetupPoint.
        /// </summary>
        Vector3Int worldInteractPosition;

        /// <summary>
        /// Owning organization, set after construction through SetOrganizaiton; the redistribution
        /// calls and the state checks go through it.
        /// </summary>
        WorldOrganization worldOrganization;

        /// <summary>
        /// Starts an empty group with limit 0 and no custom name; id and organization are assigned
        /// later, and IsFull is true until a limit is set, since 0 &gt;= 0.
        /// </summary>
        public WorkGroup(WorkGroupDefinition workGroupDefinition)
        {
            this.workGroupDefinition = workGroupDefinition;
            workGroupName = "";
            members = new List<WorldNPC>();
            activeMembers = new List<ActiveNPC>();
            maxMembersInGroup = 0;
            professions = Utils.ToEnumList(workGroupDefinition.associatedProfessions);
            preferredEquipments = new Dictionary<EquipmentSlot,
                EquipmentDefinition>();
        }

        public void SetOrganizaiton(WorldOrganization worldOrganization)
        {
            this.worldOrganization = worldOrganization;
        }
        /// <summary>
        /// Converts references to IDs: members become their ids, the definition becomes its
        /// WorkGroupName value, and the template becomes its numeric ID, or -1 when none is linked.
        /// </summary>
        public ISerializableItem Serialize()
        {
            WorkGroupSaveData workGroupSaveData = new WorkGroupSaveData();

            workGroupSaveData.id = id;
            workGroupSaveData.workGroupPurposeID = (int)workGroupDefinition.workGroupName;
            workGroupSaveData.memberIDs = new List<int>();
            foreach (WorldNPC member in members) {
                workGroupSaveData.memberIDs.Add(member.id);
            }
            workGroupSaveData.maxMembersInGroup = maxMembersInGroup;
            workGroupSaveData.isMarkedToBeBlessed = isMarkedToBeBlessed;
            workGroupSaveData.isMarkedToHaveHorses = isMarkedToHaveHorses;
            workGroupSaveData.isMarkedToBeWellTrained = isMarkedToBeWellTrained;
            workGroupSaveData.individualPayAmount = individualPayAmount;
            workGroupSaveData.workGroupState = (int)workGroupState;
            workGroupSaveData.meetupPoint = worldInteractPosition;
            workGroupSaveData.worldInteractPositionSetTimestmap = worldInteractPositionSetTimestmap;
            workGroupSaveData.returnTimestamp = returnTimestamp;
            workGroupSaveData.workGroupName = workGroupName;

            if (linkedEquipmentTemplate == null)
            {
                workGroupSaveData.linkedEquipmentTemplate = -1;
            }
            else {
                workGroupSaveData.linkedEquipmentTemplate = linkedEquipmentTemplate.GetNumID();
            }
            //Equipment slots table
            if (preferredEquipments.Count > 0)
            {
                // Slots and items are written as two parallel arrays that share an index; with no
                // preferences both arrays stay unassigned, which LoadSaveData accepts through its
                // null check.
                workGroupSaveData.equipmentSlots = new int[preferredEquipments.Count];
                workGroupSaveData.equipmentDefinitions = new int[preferredEquipments.Count];

                int i = 0;
                foreach (KeyValuePair<EquipmentSlot, EquipmentDefinition> pair in preferredEquipments)
                {
                    workGroupSaveData.equipmentSlots[i] = (int)pair.Key;
                    // The item is stored as its equipmentName enum value and looked up again
                    // through EconomyManager on load.
                    workGroupSaveData.equipmentDefinitions[i] = (int)pair.Value.equipmentName;
                    i++;
                }
            }
            return workGroupSaveData;
        }

        /// <summary>
        /// First load pass: restores only value fields and equipment preferences, because members
        /// and the template live in other databases and are resolved later in BindSaveData; it
        /// yields nothing, so it finishes in a single step.
        /// </summary>
        public IEnumerator LoadSaveData(ISerializableItem saveData)
        {
            WorkGroupSaveData workGroupSaveData = (WorkGroupSaveData)saveData;
            maxMembersInGroup = workGroupSaveData.maxMembersInGroup;
            isMarkedToBeBlessed = workGroupSaveData.isMarkedToBeBlessed;
            isMarkedToHaveHorses = workGroupSaveData.isMarkedToHaveHorses;
            isMarkedToBeWellTrained = workGroupSaveData.isMarkedToBeWellTrained;
            individualPayAmount = workGroupSaveData.individualPayAmount;
            workGroupState = (WorkGroupState)workGroupSaveData.workGroupState;
            worldInteractPosition = workGroupSaveData.meetupPoint;
            worldInteractPositionSetTimestmap = workGroupSaveData.worldInteractPositionSetTimestmap;
            returnTimestamp = workGroupSaveData.returnTimestamp;
            workGroupName = workGroupSaveData.workGroupName;
            //Equipment slots table
            preferredEquipments = new Dictionary<EquipmentSlot, EquipmentDefinition>();
            if (workGroupSaveData.equipmentSlots != null)
            {
                for (int i = 0; i < workGroupSaveData.equipmentSlots.Length; i++) {
                    // Rebuilds pairs by shared index, so equipmentDefinitions must be at least as
                    // long as equipmentSlots, and a repeated slot would make Add throw.
                    preferredEquipments.Add(
                        (EquipmentSlot)workGroupSaveData.equipmentSlots[i],
                        EconomyManager.instance.GetEquipmentDefinition((EquipmentName)workGroupSaveData.equipmentDefinitions[i]));
                }
            }
            yield break;
        }

        /// <summary>
        /// Second load pass: looks up each saved member ID in the NPC database, skips IDs that no
        /// longer resolve, and also records the member's active NPC when it has one, so both lists
        /// start out matching.
        /// </summary>
        public IEnumerator BindSaveData(ISerializableItem saveData)
        {
            WorkGroupSaveData workGroupSaveData = (WorkGroupSaveData)saveData;
            foreach (int member in workGroupSaveData.memberIDs) {
                WorldNPC npc = NPCManager.instance.worldNPCDB.GetItemByID(member);
                if (npc != null) {
                    members.Add(npc);

                    if (npc.HasActiveNPC())
                        activeMembers.Add(npc.activeNPC);
                }
            }
            // -1 is the value Serialize writes when no template is linked.
            if (workGroupSaveData.linkedEquipmentTemplate != -1)
            {
                linkedEquipmentTemplate = MilitaryManager.instance.equipmentTemplatesDB.GetItemByID(workGroupSaveData.linkedEquipmentTemplate);
            }
            yield break;
        }

        /// <summary>
        /// Third load pass; only groups whose definition is Soldiers subscribe to the hourly tick,
        /// matching CanBeSentToWar.
        /// </summary>
        public IEnumerator AfterLoadingFinished()
        {
            if (hasExecutedAfterLoadingFinished) {
                yield break;
            }
            hasExecutedAfterLoadingFinished = true;

            if (workGroupDefinition.workGroupName == WorkGroupName.Soldiers) {
                GameManager.instance.onHourTick.AddListener(OnHourTick);
            }
            yield break;
        }

        /// <summary>
        /// If preferred army has linked equipment to use in case of war, then call this.
        /// Note: Only one template can be linked at a time.
        /// </summary>
        public void LinkEquipmentTemplate(RegimentEquipmentTemplate template) {
            // Template slots overwrite existing preferences and add missing ones; slots the
            // template lacks keep their current preference.
            linkedEquipmentTemplate = template;
            foreach (KeyValuePair<EquipmentSlot, EquipmentDefinition> pair in template.equipment) {
                if (preferredEquipments.ContainsKey(pair.Key))
                    preferredEquipments[pair.Key] = pair.Value;
                else
                    preferredEquipments.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Set a preferred equipment for members of this work group.
        /// </summary>
        public void SetPreferredEquipment(EquipmentSlot slot, EquipmentName equipment) {
            // Resolves the name through EconomyManager, then uses the overload that takes a
            // definition.
            SetPreferredEquipment(slot, EconomyManager.instance.GetEquipmentDefinition(equipment));
        }

        /// <summary>
        /// Set a preferred equipment for members of this work group.
        /// </summary>
        public void SetPreferredEquipment(EquipmentSlot slot, EquipmentDefinition equipment) {
            //If no prefered equipment name is given, remove the slot reservation.
            //This is useful for merchants who want to sell the blocked slot.
            if (equipment == null) {
                // Removal goes ahead even for a slot that the linked template holds.
                if (preferredEquipments.ContainsKey(slot)) {
                    preferredEquipments.Remove(slot);
                }
            } else {
                //If the preferred equipment for this slot is linked to a different template,
                //don't let it modify the slot.
                if (linkedEquipmentTemplate != null &&
                    linkedEquipmentTemplate.equipment.ContainsKey(slot) &&
                    linkedEquipmentTemplate.equipment[slot] != equipment) {
                    // Returning here also skips the member update below, so a locked slot leaves
                    // everything unchanged.
                    return;
                }

                if (preferredEquipments.ContainsKey(slot)) {
                    preferredEquipments[slot] = equipment;
                } else {
                    preferredEquipments.Add(slot, equipment);
                }
            }

            //Tell members to update their own inventories related to the change
            foreach (ActiveNPC member in activeMembers) {
                // Runs after both removal and assignment, so each on-map member re-evaluates its
                // equipment.
                member.UpdateEquipmentPriority();
            }
        }

        /// <summary>
        /// True only for soldier groups in one of the four war states; Default is the only state
        /// that counts as not at war.
        /// </summary>
        public bool IsInWar() {
            return CanBeSentToWar() &&
                (
                   workGroupState == WorkGroupState.PreparingToLeave ||
                   workGroupState == WorkGroupState.Leaving ||
                   workGroupState == WorkGroupState.Left ||
                   workGroupState == WorkGroupState.Returning
                );
        }

        public int GetMaxMemberCount() {
            return maxMembersInGroup;
        }
        /// <summary>
        /// Only use this to manually set max member count. Otherwise use SetMaxMembersWithRedistribution
        /// because it also redistributes extra members into other work groups
        /// </summary>
        public void SetMaxMembers(int newMax) {
            maxMembersInGroup = newMax;
        }

        /// <summary>
        /// Sums the combat power of every member, whether on the map or not; bonusEquipments is
        /// passed through unchanged and may be null.
        /// </summary>
        public int GetCombatPowerOfMembers(HashSet<EquipmentName> bonusEquipments = null) {
            int totalCombatPower = 0;
            foreach (WorldNPC npc in members) {
                totalCombatPower += npc.GetCombatPower(bonusEquipments);
            }
            return totalCombatPower;
        }

        public void SetMaxMembersWithRedistribution(int newMax) {
            // Does nothing when no organization is set; otherwise the organization applies the new
            // limit.
            if(worldOrganization != null)
                worldOrganization.SetWorkGroupMaxMembers(this, newMax);
        }

        public void RemoveAllMembers(bool shouldRemoveImportantPerson) {
            //First separate npc's from this group
            foreach (WorldNPC npc in new List<WorldNPC>(members)) {
                npc.OnSetNewWorkGroup(null);
                if (shouldRemoveImportantPerson) {
                    ImportantPersonManager.instance.AssignImportantPerson(npc, ImportantPersonType.Undefined);
                }
            }
            members.Clear();
            activeMembers.Clear();
        }

        /// <summary>
        /// Need to call organization.RedistributeMembersIntoWorkGroups
        /// after calling this
        /// </summary>
        public void ClearMembersForRedistribution() {
            // Groups that are away at war, or moving to or from it, keep their members.
            if (workGroupState != WorkGroupState.Default) {
                return;
            }
            for (int i = 0; i < members.Count; i++) {
                if (!members[i].baseNPC.IsImportantPerson())
                {
                    members[i].OnSetNewWorkGroup(null);
                    // Stepping i back after RemoveAt stops the next member from being skipped:
                    // with [A, B] and A removed, B moves to index 0 and is checked next. Important
                    // persons stay in the group.
                    members.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// DON'T call this unless you know what you're doing.
        /// Use organization.BindWorkGroupToNPCs instead
        /// </summary>
        public void AddMember(WorldNPC npc) {
            // The NPC learns of its new group before it is listed; activeMembers is not touched
            // here and is kept through AddActiveMember.
            npc.OnSetNewWorkGroup(this);
            members.Add(npc);
        }

        /// <summary>
        /// DON'T call this unless you know what you're doing.
        /// Use organization.UnbindWorkGroupFromNPCs instead
        /// </summary>
        public void RemoveMember(WorldNPC npc)
        {
            npc.OnSetNewWorkGroup(null);
            members.Remove(npc);

            // An emptied group falls back to Default, so it can take members and be edited again.
            if (members.Count == 0) {
                workGroupState = WorkGroupState.Default;
            }
        }

        public void AddActiveMember(ActiveNPC activeNpc) {
            // Nothing here checks that the NPC is also in members, or that it is not already
            // listed.
            activeMembers.Add(activeNpc);
        }

        public void RemoveActiveMember(ActiveNPC activeNpc){
            activeMembers.Remove(activeNpc);
        }

        /// <summary>
        /// Gets the highest max work group profession level of a given member
        /// </summary>
        public int GetMemberMaxProfessionLevel(WorldNPC member) {
            // Starts at 0, so the result is never negative; with levels 2 and 5 in two associated
            // professions it returns 5.
            int maxProfLevel = 0;
            foreach (ProfessionDefinition prof in workGroupDefinition.associatedProfessions) {
                maxProfLevel = Mathf.Max(maxProfLevel, member.GetProfessionLevel(prof.professionName));
            }
            return maxProfLevel;
        }

        /// <summary>
        /// Whether this group has reached its member limit
        /// </summary>
        public bool IsFull() {
            // Important persons do not use up slots: with a limit of 5, five regular members plus
            // a general count as 5, and the group is full.
            return GetMemberCountForMaxLimitations() >= maxMembersInGroup;
        }

        /// <summary>
        /// How many members are already in this group (count)
        /// </summary>
        public int GetMemberCount() {
            return members.Count;
        }

        public int GetMemberCountForMaxLimitations() {
            // GetMemberCount counts everyone, whereas this count leaves out important persons.
            int memberCount = 0;
            foreach (WorldNPC npc in members) {
                //Don't count important persons
                if (!npc.baseNPC.IsImportantPerson()) {
                    memberCount++;
                }
            }
            return memberCount;
        }

        /// <summary>
        /// Get related professions of this group.
        /// </summary>
        public List<NPCProfessionName> GetWorkGroupProfessions() { 

            // Returns the stored list itself, so changes a caller makes show up in this group.
            return professions;
        }

        /// <summary>
        /// Sets the name of this specific work group
        /// </summary>
        public void SetCustomName(string name)
        {
            workGroupName = name;
        }

        /// <summary>
        /// Gets proper name for this work group
        /// </summary>
        public string GetDisplayName()
        {
            // A custom name is used only for groups the player can create, and only when it is not
            // empty.
            if (workGroupDefinition.canBeCreatedByPlayer && workGroupName != "")
            {
                return workGroupName;
            }

            return LocalizationManager.GetDisplayName(workGroupDefinition.workGroupName);
        }

        public List<WorldNPC> GetMembers()
        {
            // Returns the live list, not a copy.
            return members;
        }

        public List <ActiveNPC> GetActiveMembers()
        {
            return activeMembers;
        }

        public string GetID() {
            // Prefixes the numeric id, so id 12 gives SG_12.
            return "SG_" + id.ToString();
        }

        public int GetNumID() {
            return id;
        }
        //BEGIN IDBItem

        public void OnPrepareDestroyDBItem() {
            // Stops hour ticks before the group goes away, which is harmless for a UnityEvent
            // listener that was never added, then detaches all members and clears their
            // important-person roles.
            GameManager.instance.onHourTick.RemoveListener(OnHourTick);
            RemoveAllMembers(true);
        }

        public void OnDestroyDBItem() {
            // Tells listeners about the removal once the item is destroyed.
            NPCManager.instance.onWorkGroupRemoved.Invoke(this);
        }

        public Sprite GetIcon() {
            return workGroupDefinition.icon;
        }

        public WorkGroupName GetWorkGroupName() {
            return workGroupDefinition.workGroupName;
        }

        public string GetNoMembersErrorKey() {
            return workGroupDefinition.noMembersErrorKey;
        }

        public bool CanBeCreatedByPlayer() {
            return workGroupDefinition.canBeCreatedByPlayer;
        }

        public bool MemberMaxCountCanBeAdjusted() {
            return workGroupDefinition.memberMaxCountCanBeAdjusted;
        }

        public bool SupportsHorseUse() {
            return workGroupDefinition.supportsHorseUse;
        }
        //END IDBItem

        bool HasAssociatedProfessions(WorldNPC member) {
            // Requires every associated profession, not just one of them; an empty list makes this
            // true.
            foreach (ProfessionDefinition p in workGroupDefinition.associatedProfessions) {
                if (!member.professions.ContainsKey(p.professionName))
                    return false;
            }
            return true;
        }

        public bool CanBeAddedToGroup(WorldNPC member) {
            // Each flag of the member is ANDed with the flags the definition allows, so any shared
            // bit passes; the group must also be in Default and, when the definition requires it,
            // the member must hold all associated professions.
            WorkGroupCategory category = member.baseNPC.GetWorkGroupCategory();
            SocialClassType classType = member.GetSocialClassType();
            WorkGroupHierarchyType hierarchies = member.baseNPC.GetWorkGroupHierarchyType();
            return
                workGroupState == WorkGroupState.Default &&
                ((category & workGroupDefinition.workGroupCategory) != 0) &&
                ((classType & workGroupDefinition.allowedClassType) != 0) &&
                ((hierarchies & workGroupDefinition.allowedWorkGroupHierarchyTypes) != 0) &&
                (workGroupDefinition.requireProfessions == false || HasAssociatedProfessions(member));
        }

        public Dictionary<EquipmentSlot, EquipmentDefinition> GetPreferredEquipments() {
            // Returns the live dictionary, which callers can change.
            return preferredEquipments;
        }

        public float GetAverageHappinessOfNonLeaders() {
            // Averages over members that have an active NPC, important persons included: 0.6 and
            // 0.8 give 0.7, and with nobody on the map it returns 1.
            float happiness = 0f;
            int count = 0;
            foreach (WorldNPC member in members) {
                if (member.activeNPC != null) {
                    happiness += member.activeNPC.GetHappiness();
                    count++;
                }
            }
            if (count == 0)
                return 1f;

            return happiness / count;
        }

        public bool DisplayAverageHappiness() {
            return workGroupDefinition.displayAverageHappiness;
        }

        public bool GetIsMarkedToBeBlessed() {
            return isMarkedToBeBlessed;
        }

        public void MarkToBeBlessed(bool val) {
            isMarkedToBeBlessed = val;
        }

        public bool GetIsMarkedToHaveHorses() {
            return isMarkedToHaveHorses;
        }

        public void MarkToHaveHorses(bool val) {
            isMarkedToHaveHorses = val;
        }

        public bool GetIsMarkedToBeWellTrained() { 
            return isMarkedToBeWellTrained;
        }

        public void MarkToBeWellTrained(bool val) { 
            isMarkedToBeWellTrained = val;
        }

        public int GetIndividualPayAmount() {
            return individualPayAmount;
        }

        public void SetIndividualPayAmount(int val) {
            individualPayAmount = val;
        }

        public bool CanBeUIModified() {
            // Only groups in Default can be edited from the UI; every war state locks them.
            return workGroupState == WorkGroupState.Default;
        }

        public bool CanBeSentToWar() {
            return workGroupDefinition.workGroupName == WorkGroupName.Soldiers;
        }

        public bool IsReadyToSendToWar() { 
            // In tutorial mode the group can go only once the send-soldier goal group is active;
            // in other modes any non-empty soldier group in Default is ready.
            return CanBeUIModified()
                && workGroupDefinition.workGroupName == WorkGroupName.Soldiers
                && members.Count != 0
                && 
                (GameManager.instance.gameMode != (int)GameMode.Tutorial ||
                GameManager.instance.IsGoalGroupActive(GoalGroupName.SendSoldierToWar))
                ;
        }

        public Vector3Int GetWorldInteractPosition() {
            return worldInteractPosition;
        }

        public bool IsPreparingForDeparture()
        {
            return workGroupState == WorkGroupState.PreparingToLeave;
        }

        public bool IsLeavingMap()
        {
            return workGroupState == WorkGroupState.Leaving;
        }

        public bool IsReturningFromDeparture()
        {
            return workGroupState == WorkGroupState.Returning;
        }

        /// <summary>
        /// Switches state, stamps the time for the one-day timeout, and picks a walkable meetup
        /// tile. Army meetup zones with stables behaviour are tried first, then the other army
        /// meetup zones, each group of zones in random order with ten random tile picks per zone.
        /// If no pick is walkable, the tile of a random active member is used when
        /// includeMemberPosition is true; otherwise the group goes back to Default and members are
        /// redistributed.
        /// </summary>
        public void SetStateWithInteractPosition(List<Zone> organizationZones, WorkGroupState newState, bool includeMemberPosition)
        {
            workGroupState = newState;
            worldInteractPositionSetTimestmap = GameManager.instance.GetWorldTime();
            // Listeners hear of the state change before a position is chosen, and again once it is
            // set.
            NPCManager.instance.onWorkGroupChanged.Invoke(this);

            //Get a zone first from the list of army meetup zones
            List<Zone> meetupZone = new List<Zone>();
            List<Zone> otherMeetupZones = new List<Zone>();
            foreach (Zone zone in organizationZones) {
                if (zone.GetZoneAsset().isArmyMeetupZone) {
                    if (zone.GetZoneBehaviour() is ZoneBehaviors.StablesBehavior) {
                        meetupZone.Add(zone);
                    } else {
                        otherMeetupZones.Add(zone);
                    }
                }
            }

            Utils.RandomizeList(meetupZone);

            foreach (Zone zone in meetupZone) {
                List<Vector3Int> meetupGround = zone.GetZoneTiles();
                int count = zone.GetZoneTilesCount();
                // Ten random picks per zone, which may repeat tiles, keep the search bounded; a
                // zone where none of them is walkable is passed over.
                for (int i = 0; i < 10; i++) {
                    Vector3Int tilePos = meetupGround[UnityEngine.Random.Range(0, count)];
                    if (WorldManager.instance.mapData[tilePos.x, tilePos.y].IsNPCWalkable()) {
                        worldInteractPosition = tilePos;
                        NPCManager.instance.onWorkGroupChanged.Invoke(this);
                        return;
                    }
                }
            }

            Utils.RandomizeList(otherMeetupZones);
            foreach (Zone zone in otherMeetupZones) {
                List<Vector3Int> meetupGround = zone.GetZoneTiles();
                int count = zone.GetZoneTilesCount();
                for (int i = 0; i < 10; i++) {
                    Vector3Int tilePos = meetupGround[UnityEngine.Random.Range(0, count)];
                    if (WorldManager.instance.mapData[tilePos.x, tilePos.y].IsNPCWalkable()) {
                        worldInteractPosition = tilePos;
                        NPCManager.instance.onWorkGroupChanged.Invoke(this);
                        return;
                    }
                }
            }

            //If all else fails, set the state to where an actual member currently is :/
            if (includeMemberPosition) {
                // Fallback when no zone gives a walkable tile: an on-map member's current grid
                // position becomes the meetup point.
                ActiveNPC member = activeMembers[UnityEngine.Random.Range(0, activeMembers.Count)];
                worldInteractPosition = member.GetPosInGrid();
            } else {
                // Without a fallback position the state change is undone and members are
                // regrouped.
                workGroupState = WorkGroupState.Default;
                worldOrganization.RedistributeMembersIntoWorkGroups();
            }

            NPCManager.instance.onWorkGroupChanged.Invoke(this);
        }

        /// <summary>
        /// Departure starts once every active member is executing a prepare-for-departure goal, or
        /// a full in-game day after the meetup was set; an empty activeMembers list counts as ready
        /// at once.
        /// </summary>
        private void CheckForPreparingToLeave()
        {
            bool npcsNotReady = false;
            //First check if all members are in place and are ready to go to war
            foreach (ActiveNPC member in activeMembers)
            {
                if ((member.AIAgent.currentGoal is GPrepareForDeparture ||
                    member.AIAgent.currentGoal is GPrepareForDepartureWithHorse) &&
                    member.AIAgent.IsExecutingActivity())
                {
                    //alright
                }
                else {
                    npcsNotReady = true;
                    // One member who is not ready is enough to keep waiting, so the loop stops
                    // early.
                    break;
                }
            }

            if (!npcsNotReady ||
                WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), worldInteractPositionSetTimestmap, WorldTime.GetDayLengthInSeconds()))
            {
                //Regiment will leave without the members who didn't make it.
                List<WorldNPC> revokedMembers = new List<WorldNPC>();
                //Remove all members who didn't make it to the departure (if for some reason)
                foreach (ActiveNPC member in activeMembers) {
                    if ((member.AIAgent.currentGoal is GPrepareForDeparture ||
                    member.AIAgent.currentGoal is GPrepareForDepartureWithHorse) &&
                    member.AIAgent.IsExecutingActivity())
                    {
                        //member is at the departure. do nothing
                    }
                    else {
                        // Members not in position are gathered here and removed in a separate loop
                        // below.
                        revokedMembers.Add(member.worldNPC);
                    }
                }
                foreach (WorldNPC revoked in revokedMembers) {
                    if (revoked.baseNPC.IsImportantPerson()) {
                        // A revoked important person loses that role before leaving the group.
                        ImportantPersonManager.instance.AssignImportantPerson(revoked, ImportantPersonType.Undefined);
                    }
                    RemoveMember(revoked);
                }

                // Setting Leaving before redistributing keeps this group out of the
                // redistribution: ClearMembersForRedistribution skips groups that are not in
                // Default, and CanBeAddedToGroup rejects them.
                workGroupState = WorkGroupState.Leaving;
                worldOrganization.RedistributeMembersIntoWorkGroups();
                // If every member was revoked, RemoveMember had already set Default, but the line
                // above overwrote it, so Default is restored here.
                if (members.Count == 0) {
                    workGroupState = WorkGroupState.Default;
                }

                //All group members get a ticket to go to the map edge
                //Set meetup position to somewhere outside the map, and let the NPC members move there
                {
                    List<Vector3Int> spawnPoints = WorldManager.instance.spawnPoints;
                    // The exit point is picked at random from the world's spawn points; this also
                    // runs when the group has just fallen back to Default.
                    worldInteractPosition = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Count)];
                    NPCManager.instance.onWorkGroupChanged.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Waits until no member still has an active NPC; then the group becomes Left, its return
        /// time and each member's fate are rolled, blessings are tried, and the departure is
        /// recorded with royalty, listeners and the achievement stat.
        /// </summary>
        private void CheckForLeaving()
        {
            //Is all members are removed, leave the group, they are at their journey towards the map edge
            bool hasActiveGroupMemberInMap = false;
            foreach (WorldNPC npc in members)
            {
                if (npc.HasActiveNPC()) {
                    hasActiveGroupMemberInMap = true;
                    //This group member has not made it to map edge yet
                }
            }

            // Marshal bonuses are read on every call but used only once the group has left.
            float marshalWarAllDieSurvivalBonus = MilitaryManager.instance.GetMarshalWarAllDieSurvivalBonus();
            float marshalWarPersonalSurvivalBonus = MilitaryManager.instance.GetMarshalWarPersonalSurvivalBonus();

            if (!hasActiveGroupMemberInMap) {
                workGroupState = WorkGroupState.Left;

                //Roll for return timestamp
                Vector2Int minMaxDuration = MilitaryManager.instance.militaryData.warTimeRandomMinMaxHours * WorldTime.ConvertFromHours(1);
                // The min to max war length in hours is scaled by one hour's worth of world time
                // and rolled with integer Random.Range, whose upper bound is excluded; the return
                // time is the current time plus that roll.
                returnTimestamp = GameManager.instance.GetWorldTime() + (uint)UnityEngine.Random.Range(minMaxDuration.x, minMaxDuration.y);
                //Roll all dies
                if (MathUtils.RollChance(MilitaryManager.instance.militaryData.warAllDieChance - marshalWarAllDieSurvivalBonus))
                {
                    // A group-wide wipe, whose chance the marshal all-die bonus lowers, marks
                    // every member; otherwise each member rolls alone using the personal survival
                    // bonus.
                    foreach (WorldNPC npc in members)
                    {
                        npc.MarkDeadOnTryToReturn();
                    }
                }
                //Roll if one dies
                else
                {
                    foreach (WorldNPC npc in members)
                    {
                        npc.RollDeadOnTryToReturn(marshalWarPersonalSurvivalBonus);
                    }
                }
                //Roll for blessings, but only if the regiment was prepared with blessing coma
                foreach (WorldNPC npc in members)
                {
                    npc.TryMarkAsBlessedOnDeparture();
                }

                if (workGroupDefinition.workGroupName == WorkGroupName.Soldiers) {
                    RoyaltyManager.instance.MarkRegimentAsSentToWar(this);
                }

                NPCManager.instance.onWorkGroupChanged.Invoke(this);

                // Raises the regiments-in-war stat by one per departure.
                AchievementConnectionManager.instance.ChangeIntStat(StatAPIName.RegimentsInWar, 1);
            }
        }

        /// <summary>
        /// Once the return time has passed, members flagged dead or with max HP under 0.05 are
        /// marked for destruction along with their mounts. Survivors receive war conditions, lose
        /// mounts flagged dead, get a meetup in the organization's owned zones and spawn at the
        /// border. If nobody survives, a death notification fires and the group goes back to
        /// Default.
        /// </summary>
        private void CheckForLeft()
        {
            if (WorldTime.TimestampIsInThePast(GameManager.instance.GetWorldTime(), returnTimestamp))
            {
                //Figure out what members did return alive, and which didn't
                List<WorldNPC> toReturn = new List<WorldNPC>();
                List<WorldNPC> toDie = new List<WorldNPC>();
                foreach (WorldNPC npc in members)
                {
                    // A member counts as dead either from the earlier roll or when max HP is below
                    // 0.05.
                    if (npc.GetIsDeadOnReturn() || npc.CalculateMaxHP() < 0.05f)
                    {
                        toDie.Add(npc);
                    }
                    else
                    {
                        toReturn.Add(npc);
                    }
                }

                //Deal with dead ones first
                foreach (WorldNPC npc in toDie)
                {
                    npc.wasRemovedByDeath = true;
                    npc.deathDamageType = AIAgentDamageType.War;
                    NPCManager.instance.worldNPCDB.MarkItemToBeDestroyed(npc);
                    // A dead member's mount is marked for destruction with it.
                    if (npc.IsMounting()) {
                        AnimalManager.instance.worldAnimalDB.MarkItemToBeDestroyed(npc.GetMount());
                    }
                }

                //Deal with alive ones
                if (toReturn.Count > 0 )
                {
                    List<INotificationTarget> targets = new List<INotificationTarget>();

                    foreach (WorldNPC npc in toReturn){
                        targets.Add(npc);
                        npc.ApplyHealthConditionsAndMarkFromWar();
                        //Special condition, horses can also die. But only the ones with flag
                        if (npc.IsMounting() && npc.GetMount().GetIsDeadOnReturn()) {
                            AnimalManager.instance.worldAnimalDB.MarkItemToBeDestroyed(npc.GetMount());
                        }
                    }

                    //Set their goal to go to their meetup point. That is, the banner point
                    SetStateWithInteractPosition(
                        worldOrganization.activeOrganization.GetOwnedZones(true),
                        WorkGroupState.Returning,
                        false);
 
                    // includeMemberPosition is false in the call above, so a failed meetup search
                    // sends the group straight back to Default instead of using a member's tile;
                    // the survivors are then spawned at the border.
                    NPCManager.instance.SpawnVillagersAtBorderWithDelay(toReturn);

                    //Set Notification
                    WorkGroupNotificationContextData contextData = new WorkGroupNotificationContextData();
                    contextData.SetWorkGroup(this);
                    // Survivors are the targets of the return notification.
                    NotificationManager.instance.TriggerNotification(
                        NotificationName.RegimentReturnedFromWar,
                        NotificationContextTypeName.Default,
                        contextData,
                        targets
                        );
                    
                }
                //Everybody in the groups are dead, remove the group
                else {
                    WorkGroupNotificationContextData contextData = new WorkGroupNotificationContextData();
                    contextData.SetWorkGroup(this);
                    NotificationManager.instance.TriggerNotification(
                        NotificationName.RegimentDiedFromWar,
                        NotificationContextTypeName.Default,
                        contextData,
                        null
                        );
                    // With no survivors, the group becomes editable again and members are
                    // regrouped.
                    workGroupState = WorkGroupState.Default;
                    worldOrganization.RedistributeMembersIntoWorkGroups();
                }

                NPCManager.instance.onWorkGroupChanged.Invoke(this);
            }
        }

        /// <summary>
        /// Ends the return once every active member is executing a wait-on-return goal, or one day
        /// after the meetup was set; an empty activeMembers list ends it at once.
        /// </summary>
        private void CheckForReturning()
        {
            bool allInPlace = true;
            foreach (ActiveNPC member in activeMembers)
            {
                if ((member.AIAgent.currentGoal is GWaitOnReturnal ||
                    member.AIAgent.currentGoal is GWaitOnReturnalWithHorse) &&
                    member.AIAgent.IsExecutingActivity())
                {
                    //alright
                }
                else
                {
                    allInPlace = false;
                    break;
                }
            }

            if (allInPlace ||
                WorldTime.TimestampIsDeltaTimeAgo(GameManager.instance.GetWorldTime(), worldInteractPositionSetTimestmap, WorldTime.GetDayLengthInSeconds()))
            {
                workGroupState = WorkGroupState.Default;
                worldOrganization.RedistributeMembersIntoWorkGroups();

                NPCManager.instance.onWorkGroupChanged.Invoke(this);
            }
        }        

        /// <summary>
        /// Advances at most one state per hour, so a full war cycle takes several ticks; a group in
        /// Default does nothing here.
        /// </summary>
        void OnHourTick(uint worldTime, uint newWorldTime)
        {
            //Check if current state is over

            //Preparing to leave -> Leaving
            if (workGroupState == WorkGroupState.PreparingToLeave)
            {
                CheckForPreparingToLeave();
            }
            //Leaving -> Left
            else if (workGroupState == WorkGroupState.Leaving)
            {
                CheckForLeaving();
            }
            //Left -> Returning
            else if (workGroupState == WorkGroupState.Left)
            {
                CheckForLeft();
            }
            //Returning -> Default
            else if (workGroupState == WorkGroupState.Returning)
            {
                CheckForReturning();
            }
        }

        public bool GetIsWellTrained(WorldNPC member) {
            // Well trained means the member has the skill tied to the preferred right-hand item;
            // with no right-hand preference, or a null one, the result is false.
            return
                preferredEquipments.ContainsKey(EquipmentSlot.RightHand) &&
                preferredEquipments[EquipmentSlot.RightHand] != null &&
                member.HasSkill(preferredEquipments[EquipmentSlot.RightHand].relatedSkill.skillName);
        }

        public ActiveNPC GetActiveExecutioner() {
            // Returns the first executioner that is spawned on the map, or null when there is
            // none.
            for (int i = 0; i < activeMembers.Count; i++)
            {
                if (activeMembers[i].baseNPC.GetImportantPersonType() == ImportantPersonType.Executioner) {
                    return activeMembers[i];
                }
            }
            return null;
        }

        public bool HasGeneralWithWarVeteran() {
            // Checks all members, on the map or not, for a general who has the war-veteran skill.
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].baseNPC.GetImportantPersonType() == ImportantPersonType.General &&
                    members[i].HasSkill(Skills.SkillName.WarVeteran))
                {
                    return true;
                }
            }
            return false;
        }

        public bool GetSingleGroupRequired() {
            return workGroupDefinition.singleGroupRequired;
        }

        public bool CanBeRemoved() { 
            // Removable only when the player can create the group and it is in Default; when the
            // definition requires a single group, the organization must hold at least two groups
            // of that name.
            return CanBeCreatedByPlayer() && CanBeUIModified() && (!GetSingleGroupRequired() || worldOrganization.GetWorkGroups()[workGroupDefinition.workGroupName].Count > 1);
        }

        public WorkGroupCategory GetWorkGroupCategory() { 
            return workGroupDefinition.workGroupCategory;
        }

        public int GetEquipmentLevelForRedistribution(WorldNPC member) { 
            // Counts slots where the member already wears exactly the preferred item: three
            // preferences with two matching give 2, and null preferences never count.
            int level = 0;
            foreach(KeyValuePair<EquipmentSlot, EquipmentDefinition> pair in preferredEquipments) {
                Equipment equipment;
                if(pair.Value != null &&
                    member.baseNPC.equipments.TryGetValue(pair.Key, out equipment) &&
                    equipment != null &&
                    equipment.equipmentDefinition == pair.Value
                    ) {
                    level++;
                }
            }
            return level;
        }

        public bool HasImportantPerson(ImportantPersonType importantPersonType)
        {
            // Searches all members, including those off the map, while GetActiveImportantPerson
            // looks only at spawned ones.
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].baseNPC.GetImportantPersonType() == importantPersonType)
                {
                    return true;
                }
            }
            return false;
        }

        public ActiveNPC GetActiveImportantPerson(ImportantPersonType type) {
            for (int i = 0; i < activeMembers.Count; i++) {
                if (activeMembers[i].baseNPC.GetImportantPersonType() == type) {
                    return activeMembers[i];
                }
            }
            return null;
        }

        public WorldNPC GetWorldImportantPerson(ImportantPersonType type) {
            for (int i = 0; i < members.Count; i++) {
                if (members[i].baseNPC.GetImportantPersonType() == type) {
                    return members[i];
                }
            }
            return null;
        }

        //START Agent Filter

        public Sprite GetFilterIcon()
        {
            // Filter icon and UI order both come from the definition.
            return workGroupDefinition.icon;
        }

        public int GetUIOrderID()
        {
            return workGroupDefinition.uiOrderID;
        }

        public AgentFilterType GetAgentFilterType()
        {
            // Always the WorkGroup type, whereas AgentFilterDefinition reads its type from the
            // asset.
            return AgentFilterType.WorkGroup;
        }

        public bool CanHaveImportantPerson(ImportantPersonType importantPersonType)
        {
            // Leaves the rule for each group to ImportantPersonManager.
            return ImportantPersonManager.instance.CanWorkGroupHaveImportantPersonType(importantPersonType, this);
        }


        //END Agent Filter

        public enum WorkGroupState { 
            /// <summary>
            /// Default is the idle, editable state; soldier groups then step through
            /// PreparingToLeave, Leaving, Left and Returning, and back to Default.
            /// </summary>
            Default,
            PreparingToLeave,
            Leaving,
            Left,
            Returning,
        }
    }
