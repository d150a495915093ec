/*
 * Tracks one opposition faction: its members, a leader, ranked hierarchy levels beneath the
 * leader, and a stage measured against the population of player-controlled family businesses. It
 * also drives the uprising and surrender that follow from that stage. Membership changes (adding,
 * removing, culling, finishing a load) funnel into RedistributeMembers, which re-sorts everyone
 * but the leader into levels 2 and deeper and then recomputes the stage, raising notifications
 * when a higher stage is first reached. oppositionMembersSet is the membership record; the levels
 * are rebuilt from it and can still list departed NPCs between a removal and the redistribution
 * after it. Saving keeps only the leader and member IDs, and loading runs LoadSaveData, then
 * BindSaveData once NPCs can be looked up, then AfterLoadingFinished to rebuild the hierarchy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Achievements;

public class OppositionGroup : ISerializable
{
    /// <summary>
    /// Selects which population GetOppositionGroupMaxMembers counts and which branch the stage,
    /// resolve, surrender and trigger-day logic take; a type other than Resistance or Coup counts
    /// nobody and never passes the resolve check.
    /// </summary>
    public OppositionGroupTypes oppositionGroupType;
    /// <summary>
    /// Index 0 is level 1 and holds the leader at levelMembers[0]; index i holds level i + 1.
    /// Levels are appended one at a time through ValidateHierarchyStructureLevelExist, and
    /// RedistributeMembers empties them rather than removing them.
    /// </summary>
    public List<OppositionHierarchyLevel> oppositionHierarchyLevels = new List<OppositionHierarchyLevel>();
    /// <summary>
    /// The membership record: removals update this set first, and the levels only catch up on the
    /// next RedistributeMembers, so code that reads the levels checks NPCs against this set.
    /// </summary>
    public HashSet<ActiveNPC> oppositionMembersSet = new HashSet<ActiveNPC>();
    public HashSet<BaseOrganization> discoveredOrganizations = new HashSet<BaseOrganization>();

    /// <summary>
    /// Both discovery counters are saved and restored, and SoftDismantle sets them back to 0.
    /// </summary>
    public int highestDiscoveredLevel;
    public int discoveryProgressionLevel;

    /// <summary>
    /// Stage last computed by CalculateOppositionStage; it can go down as well as up.
    /// </summary>
    public OppositionStage oppositionStage;
    /// <summary>
    /// Highest stage a notification has been raised for since the last SoftDismantle; it only rises
    /// between resets, so a stage that drops and returns does not notify twice.
    /// </summary>
    public OppositionStage notifiedOppositionStage;

    /// <summary>
    /// Set by TryTriggerOppositionDay each early morning while the stage is Active; a resistance
    /// uprising is only evaluated on a day this is true, and SoftDismantle clears it.
    /// </summary>
    public bool isOppositionTriggerDay;
    /// <summary>
    /// True from SetOppositionEventActive until SoftDismantle; while true, OnHourTick skips the
    /// uprising checks and single removals test the surrender threshold.
    /// </summary>
    public bool isOppositionEventActive;
    public bool shouldPlanForOpposition;
    /// <summary>
    /// Member count when the event became active, the divisor of the surrender ratio in
    /// TryRemoveMember.
    /// </summary>
    public int membersOnOppositionEventActiveStart;

    public OppositionGroup(OppositionGroupTypes oppositionGroupTypes)
    {
        this.oppositionGroupType = oppositionGroupTypes;
    }

    /// <summary>
    /// Flattens the group into OppositionGroupSaveData: enums become ints and NPCs become numeric
    /// IDs, with the leader written on its own (0 when there is none). The levels below the leader
    /// are not written, because AfterLoadingFinished rebuilds them from the members.
    /// </summary>
    public ISerializableItem Serialize()
    {
        OppositionGroupSaveData oppositionGroupSaveData = new OppositionGroupSaveData();
        oppositionGroupSaveData.oppositionGroupType = (int)oppositionGroupType;
        oppositionGroupSaveData.highestDiscoveredLevel = highestDiscoveredLevel;
        oppositionGroupSaveData.discoveryProgressionLevel = discoveryProgressionLevel;
        oppositionGroupSaveData.oppositionLeader = GetOppositionLeader() != null ? GetOppositionLeader().GetNumID() : 0;
        oppositionGroupSaveData.oppositionMembers = new List<int>();
        foreach (var oppositionMember in oppositionMembersSet)
        {
            oppositionGroupSaveData.oppositionMembers.Add(oppositionMember.GetNumID());
        }
        oppositionGroupSaveData.oppositionStage = (int)oppositionStage;
        oppositionGroupSaveData.notifiedOppositionStage = (int)notifiedOppositionStage;
        oppositionGroupSaveData.isOppositionTriggerDay = isOppositionTriggerDay;
        oppositionGroupSaveData.isOppositionActive = isOppositionEventActive;
        oppositionGroupSaveData.membersOnOppositionActiveStart = membersOnOppositionEventActiveStart;
        oppositionGroupSaveData.shouldPlanForOpposition = shouldPlanForOpposition;

        return oppositionGroupSaveData;
    }

    /// <summary>
    /// Restores the scalar fields only; NPC references are resolved later in BindSaveData. As an
    /// iterator, the body runs when the caller first advances the enumerator, not when the method
    /// is called.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        OppositionGroupSaveData oppositionGroupSaveData = (OppositionGroupSaveData)saveData;
        this.oppositionGroupType = (OppositionGroupTypes)oppositionGroupSaveData.oppositionGroupType;
        this.highestDiscoveredLevel = oppositionGroupSaveData.highestDiscoveredLevel;
        this.discoveryProgressionLevel = oppositionGroupSaveData.discoveryProgressionLevel;
        this.oppositionStage = (OppositionStage)oppositionGroupSaveData.oppositionStage;
        this.notifiedOppositionStage = (OppositionStage)oppositionGroupSaveData.notifiedOppositionStage;
        this.isOppositionTriggerDay = oppositionGroupSaveData.isOppositionTriggerDay;
        this.isOppositionEventActive = oppositionGroupSaveData.isOppositionActive;
        this.membersOnOppositionEventActiveStart = oppositionGroupSaveData.membersOnOppositionActiveStart;
        this.shouldPlanForOpposition = oppositionGroupSaveData.shouldPlanForOpposition;

        yield break;
    }

    /// <summary>
    /// Resolves saved IDs through the active NPC database, so it must run after those NPCs exist.
    /// IDs that no longer resolve are dropped. The leader goes into the set and into level 1; the
    /// member list normally repeats the leader's ID, which the HashSet ignores as a duplicate.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        OppositionGroupSaveData oppositionGroupSaveData = (OppositionGroupSaveData)saveData;

        ActiveNPC leader = NPCManager.instance.activeNPCDB.GetItemByID(oppositionGroupSaveData.oppositionLeader);
        if (leader != null)
        {
            oppositionMembersSet.Add(leader);
            // Creates level 1 when the list is still empty, so index 0 exists for the next line.
            ValidateHierarchyStructureLevelExist(1);
            oppositionHierarchyLevels[0].levelMembers.Add(leader);
        }

        foreach (var memberID in oppositionGroupSaveData.oppositionMembers)
        {
            ActiveNPC member = NPCManager.instance.activeNPCDB.GetItemByID(memberID);

            if (member != null)
            {
                this.oppositionMembersSet.Add(member);
            }
        }

        yield break;
    }

    /// <summary>
    /// When the saved leader could not be resolved but members remain, one is promoted. The levels
    /// below are then rebuilt and the stage recomputed, which can raise a notification if the new
    /// stage exceeds the restored notifiedOppositionStage.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        if (GetOppositionLeader() == null && oppositionMembersSet.Count != 0)
        {
            FindNewLeader();
        }

        RedistributeMembers();

        yield break;
    }

    /// <summary>
    /// Appends a level only when the requested level is exactly the next one (level - 1 equals the
    /// current count); for an existing level, or one further out, it does nothing. Level 1 is built
    /// with 0 as its first argument and each later level with the previous level's maxMembers,
    /// which is why RedistributeMembers grows the list one level per pass.
    /// </summary>
    private void ValidateHierarchyStructureLevelExist(int level)
    {
        if (level - 1 == oppositionHierarchyLevels.Count)
        {
            //NOTE - Might increment this in the future once we get ports to represent rest of hierarchy. Still have not decided if upper levels will be encapsulated inside OppositionGroup
            if (level == 1)
            {
                oppositionHierarchyLevels.Add(new OppositionHierarchyLevel(0, level));
            }
            else
            {
                oppositionHierarchyLevels.Add(new OppositionHierarchyLevel(oppositionHierarchyLevels[level - 2].maxMembers, level));
            }
        }
    }

    /// <summary>
    /// Called here when the last member leaves: SoftDismantle's resets plus a fresh, empty level
    /// list, member set and discovered-organization set.
    /// </summary>
    public void Dismantle()
    {
        SoftDismantle();

        oppositionHierarchyLevels = new List<OppositionHierarchyLevel>();
        oppositionMembersSet = new HashSet<ActiveNPC>();
        discoveredOrganizations = new HashSet<BaseOrganization>();
    }

    /// <summary>
    /// Resets discovery, trigger-day, event and stage state but keeps the members and hierarchy, so
    /// a surrendered or failed group goes on existing and can climb the stages again. Resetting
    /// notifiedOppositionStage lets its notifications fire again. Each call also sets the
    /// OppositionGroupDismantled stat to 1.
    /// </summary>
    private void SoftDismantle()
    {
        highestDiscoveredLevel = 0;
        discoveryProgressionLevel = 0;
        isOppositionTriggerDay = false;
        isOppositionEventActive = false;
        notifiedOppositionStage = OppositionStage.None;
        oppositionStage = OppositionStage.None;

        AchievementConnectionManager.instance.SetIntStat(StatAPIName.OppositionGroupDismantled, 1);
    }

    /// <summary>
    /// Stamps the NPC's join time, which later orders it in the ranking, and clears its inclination
    /// flag. The first member into an empty group becomes the leader; later ones are placed by
    /// RedistributeMembers, which also re-evaluates the stage.
    /// </summary>
    public void AddMember(ActiveNPC activeNpc)
    {
        oppositionMembersSet.Add(activeNpc);
        activeNpc.SetOppositionJoinTimestamp();
        activeNpc.RemoveIsInclinedForOpposition();

        if (oppositionMembersSet.Count == 1)
        {
            ValidateHierarchyStructureLevelExist(1);
            oppositionHierarchyLevels[0].levelMembers.Add(activeNpc);
        }

        RedistributeMembers();
    }

    /// <summary>
    /// Removes one NPC if it is a member. A departing leader is replaced before redistribution, so
    /// family ties are ranked against the new leader. With no one left the group is fully
    /// dismantled; otherwise, during an active event, it surrenders once the remaining share falls
    /// below 1 minus activeOppositionDeathPercentageSurrenderThreshold.
    /// </summary>
    public void TryRemoveMember(ActiveNPC activeNpc)
    {
        if (oppositionMembersSet.Contains(activeNpc))
        {
            oppositionMembersSet.Remove(activeNpc);

            // Level 1 holds the leader, so this asks whether the leaving NPC led the group.
            if (oppositionHierarchyLevels[0].levelMembers.Contains(activeNpc))
            {
                FindNewLeader();
            }
            RedistributeMembers();

            if (oppositionMembersSet.Count == 0)
            {
                Dismantle();
            }
            else if (isOppositionEventActive && ((float)oppositionMembersSet.Count / membersOnOppositionEventActiveStart) < (1 - OppositionManager.instance.oppositionData.activeOppositionDeathPercentageSurrenderThreshold))
            {
                // Example: with a threshold of 0.4 and 10 members at the event's start, 6
                // remaining gives 0.6, which is not below 0.6, so the group holds; at 5 remaining
                // (0.5) it surrenders.
                SurrenderOpposition();
            }
        }
    }

    /// <summary>
    /// Ends an active event: each remaining member is marked for treason without resets and set to
    /// flee, and NPC fighters targeting them drop their intention to kill. For a coup, each
    /// distinct player-controlled artisan family business among the members' organizations triggers
    /// its noble family's decision to leave. SoftDismantle then resets stage and event state while
    /// keeping the members.
    /// </summary>
    private void SurrenderOpposition()
    {
        // A set, so an organization shared by several members is handled once.
        HashSet<ActiveOrganization> oppositionActiveOrganization = new HashSet<ActiveOrganization>();
        foreach (var oppositionMember in oppositionMembersSet)
        {
            oppositionMember.SetPerformedSpecialCriminalActWithoutResets(CriminalActName.Treason);
            oppositionMember.AIAgent.SetCombatState(AIAgent.CombatState.Fleeing);
            oppositionActiveOrganization.Add(oppositionMember.GetActiveOrganization());
            List<AIAgent> fightersFocusedUs = oppositionMember.AIAgent.GetFightersFocusedUs();
            for (int i = 0; i < fightersFocusedUs.Count; i++)
            {
                // Only fighters whose agent type is an ActiveNPC are changed; other fighters are
                // left as they are.
                if (fightersFocusedUs[i].AIAgentType is ActiveNPC)
                {
                    fightersFocusedUs[i].OverrideIntentionToKillFightingTarget(false);
                }
            }
        }

        if (oppositionGroupType == OppositionGroupTypes.Coup)
        {
            foreach (var oppositionOrganization in oppositionActiveOrganization)
            {
                if (oppositionOrganization.IsControlledOrOwnedByPlayer() && oppositionOrganization.IsArtisanFamilyBusiness())
                {
                    NPCManager.instance.TriggerNobleFamilyDecideToLeave(oppositionOrganization);
                }
            }
        }
        SoftDismantle();
    }

    /// <summary>
    /// Batch removal that acts only when at least one listed NPC is a member. It picks a new leader
    /// once if any listed NPC is in level 1, re-ranks the rest, and dismantles the group when the
    /// set ends up empty.
    /// </summary>
    public void TryRemoveMembers(List<ActiveNPC> getActiveMembers)
    {
        if (oppositionMembersSet.Overlaps(getActiveMembers))
        {
            oppositionMembersSet.ExceptWith(getActiveMembers);
            foreach (var getActiveMember in getActiveMembers)
            {
                if (oppositionHierarchyLevels[0].levelMembers.Contains(getActiveMember))
                {
                    FindNewLeader();
                    break;
                }
            }

            RedistributeMembers();

            if (oppositionMembersSet.Count == 0)
            {
                Dismantle();
            }
        }
    }

    /// <summary>
    /// Clears level 1, including the old leader, then promotes the first ranked NPC that is still
    /// a member. Level 1 is scanned too and is already empty, so the new leader comes from
    /// level 2 or lower, or from any member when none is ranked. When no members are left, the
    /// group stays leaderless.
    /// </summary>
    private void FindNewLeader()
    {
        // Ensures index 0 exists before it is cleared.
        ValidateHierarchyStructureLevelExist(1);
        oppositionHierarchyLevels[0].levelMembers.Clear();

        for (int i = 0; i < oppositionHierarchyLevels.Count; i++)
        {
            //NOTE - A bit questionable on how we do it. Its the most efficient way, but the behaviour expectation is that the leader moves to the end of the line if re-elected later. 
            // To make it work we would need to move the members into a list. Not sure if slower than future algorithm redistribution
            for (int j = 0; j < oppositionHierarchyLevels[i].levelMembers.Count; j++)
            {
                // Levels can still list NPCs already removed from the set, because removals update
                // the set first; those are skipped.
                if (oppositionMembersSet.Contains(oppositionHierarchyLevels[i].levelMembers[j]))
                {
                    oppositionHierarchyLevels[0].levelMembers.Add(oppositionHierarchyLevels[i].levelMembers[j]);
                    // Removing the NPC from its old level before returning keeps it from being
                    // listed twice until the next redistribution.
                    oppositionHierarchyLevels[i].levelMembers.RemoveAt(j);
                    return;
                }
            }
        }

        // Fallback when no ranked NPC is still a member: the first member the HashSet enumerates
        // becomes leader, and HashSet order is not defined; the loop returns after one.
        foreach (var member in oppositionMembersSet)
        {
            oppositionHierarchyLevels[0].levelMembers.Add(member);
            return;
        }
    }

    /// <summary>
    /// Starts at index level + 1, which is hierarchy level level + 2. With level 0, everyone below
    /// the leader is at risk; with level 1, levels 3 and deeper are. Each NPC there rolls
    /// cullChanceByAssasionation on its own and, on success, leaves both the set and its level; the
    /// survivors are then re-ranked.
    /// </summary>
    public void TryCullGroupByLevel(int level)
    {
        float killByAssasinationChance = OppositionManager.instance.oppositionData.cullChanceByAssasionation;
        //NOTE - We cull by level, since we are assuming this is going to be used by the player as a way to cull down the ranks for easier futures gameplay.
        for (int i = level + 1; i < oppositionHierarchyLevels.Count; i++)
        {
            for (int j = 0; j < oppositionHierarchyLevels[i].levelMembers.Count; j++)
            {
                if (MathUtils.RollChance(killByAssasinationChance))
                {
                    oppositionMembersSet.Remove(oppositionHierarchyLevels[i].levelMembers[j]);
                    oppositionHierarchyLevels[i].levelMembers.RemoveAt(j);
                    // Steps back so the NPC shifted into slot j by RemoveAt is rolled as well.
                    j--;
                }
            }
        }

        RedistributeMembers();
    }

    /// <summary>
    /// Rebuilds levels 2 and deeper from scratch. Every member except the leader is snapshotted,
    /// sorted by the rank rules below, and poured into levels in order, each level taking up to its
    /// maxMembers and new levels being created as needed. It ends by re-evaluating the stage, so
    /// membership changes can raise notifications. It does nothing for an empty group.
    /// </summary>
    private void RedistributeMembers()
    {
        if (oppositionMembersSet.Count == 0)
        {
            return;
        }
        HashSet<ActiveNPC> membersHashSet = new HashSet<ActiveNPC>(oppositionMembersSet);
        ActiveNPC leader = GetOppositionLeader();
        // Taking the leader out keeps level 1 out of the ranking; when there is no leader this
        // removes null, which the HashSet simply reports as absent.
        membersHashSet.Remove(leader);

        // Organization against which each member's family tie is judged.
        ActiveOrganization leaderOrg = leader?.GetActiveOrganization();
        List<OppositionNPCSortData> membersList = new List<OppositionNPCSortData>(membersHashSet.Count);

        //NOTE - Way cheaper than using component querying in executions
        foreach (var member in membersHashSet)
        {
            membersList.Add(new OppositionNPCSortData
            {
                member = member,
                birthTime = member.baseNPC.birthTime,
                isLeaderFamily = (member.GetActiveOrganization() == leaderOrg) ? 1 : 0,
                joinTimestamp = member.GetOppositionJoinTimestamp()
            });
        }

        // Clear non-leader levels
        for (int i = 1; i < oppositionHierarchyLevels.Count; i++)
        {
            // Levels are emptied but not removed, so levels left over from a larger group stay in
            // the list and come back empty; index 0 is skipped to keep the leader.
            oppositionHierarchyLevels[i].ClearMembers();
        }

        membersList.Sort((OppositionNPCSortData npcA, OppositionNPCSortData npcB) =>
        {
            // Members of the leader's family rank first; within the same group earlier joiners
            // rank first, and equal join times fall back to birth time.
            if (npcA.isLeaderFamily != npcB.isLeaderFamily)
            {
                // Operands are reversed so a 1 sorts ahead of a 0.
                return npcB.isLeaderFamily.CompareTo(npcA.isLeaderFamily);
            }
            int joinCompare = npcA.joinTimestamp.CompareTo(npcB.joinTimestamp);
            return joinCompare != 0 ? joinCompare : npcA.birthTime.CompareTo(npcB.birthTime);
        });

        // Starts at level 2 because level 1 belongs to the leader.
        int levelIndexer = 2;
        while (membersList.Count > 0)
        {
            ValidateHierarchyStructureLevelExist(levelIndexer);
            // Level n lives at index n - 1. Example: if level 2 allows 3 and level 3 allows 5,
            // seven ranked members put 3 in level 2 and the remaining 4 in level 3, which ends the
            // loop.
            int takeCount = Mathf.Min(membersList.Count, oppositionHierarchyLevels[levelIndexer - 1].maxMembers);
            // Consume from start
            for (int i = 0; i < takeCount; i++)
            {
                oppositionHierarchyLevels[levelIndexer - 1].levelMembers.Add(membersList[i].member);
            }
            // Drops the placed members so the next level starts with the next ranked one.
            membersList.RemoveRange(0, takeCount);
            levelIndexer++;
        }

        ValidateAndTriggerNotificationsForOppositionLevel();
    }

    /// <summary>
    /// Returns the 1-based level in which an NPC first appears (1 for the leader), or 0 when it is
    /// in none.
    /// </summary>
    public int GetMemberInvolvementLevel(ActiveNPC activeNpc)
    {
        int level = 0;
        for (int i = 0; i < oppositionHierarchyLevels.Count; i++)
        {
            if (oppositionHierarchyLevels[i].levelMembers.Contains(activeNpc))
            {
                level = i + 1;
                break;
            }
        }
        return level;
    }

    /// <summary>
    /// The leader is the first entry of level 1; returns null when no levels exist or level 1 is
    /// empty.
    /// </summary>
    public ActiveNPC GetOppositionLeader()
    {
        if (oppositionHierarchyLevels.Count <= 0 || oppositionHierarchyLevels[0].levelMembers.Count <= 0)
        {
            return null;
        }
        return oppositionHierarchyLevels[0].levelMembers[0];
    }

    /// <summary>
    /// Size of the population the group draws from: the summed active members of player-controlled
    /// family businesses, peasant ones for a resistance and artisan ones for a coup; 0 for any
    /// other type.
    /// </summary>
    private int GetOppositionGroupMaxMembers()
    {
        int result = 0;
        switch (oppositionGroupType)
        {
            case OppositionGroupTypes.Resistance:
                {
                    foreach (var activeOrganization in NPCManager.instance.activeOrganizationDB.GetAllItems())
                    {
                        if (activeOrganization.worldOrganization.IsPeasantFamilyBusiness() && activeOrganization.IsControlledOrOwnedByPlayer())
                        {
                            result += activeOrganization.GetActiveMembers().Count;
                        }
                    }
                    break;
                }
            case OppositionGroupTypes.Coup:
                {
                    foreach (var activeOrganization in NPCManager.instance.activeOrganizationDB.GetAllItems())
                    {
                        if (activeOrganization.worldOrganization.IsArtisanFamilyBusiness() && activeOrganization.IsControlledOrOwnedByPlayer())
                        {
                            result += activeOrganization.GetActiveMembers().Count;
                        }
                    }
                    break;
                }
        }
        return result;
    }

    /// <summary>
    /// Turns membership into a stage. The divisor is the eligible population, but no more than the
    /// type's configured cap. Example: with a cap of 50 and 12 members, an eligible population of
    /// 30 gives 0.4, while one of 80 gives 12 / 50 = 0.24.
    /// </summary>
    private OppositionStage CalculateOppositionStage()
    {
        int oppositionMembersAmount = oppositionMembersSet.Count;
        int oppositionGroupMaxMembers = GetOppositionGroupMaxMembers();

        int maxPopulationCap = 0;
        switch (oppositionGroupType)
        {
            case OppositionGroupTypes.Resistance:
                {
                    maxPopulationCap = OppositionManager.instance.oppositionData.oppositionMaxPopulationForStageResistance;
                    break;
                }
            case OppositionGroupTypes.Coup:
                {
                    maxPopulationCap = OppositionManager.instance.oppositionData.oppositionMaxPopulationForStageCoup;
                    break;
                }
        }

        float oppositionPopulationPercentage = 0;
        if (oppositionGroupMaxMembers < maxPopulationCap)
        {
            oppositionPopulationPercentage = (float)oppositionMembersAmount / oppositionGroupMaxMembers;
        }
        else
        {
            oppositionPopulationPercentage = (float)oppositionMembersAmount / maxPopulationCap;
        }

        OppositionData oppositionData = OppositionManager.instance.oppositionData;
        OppositionStage result = OppositionStage.None;
        // Thresholds are tested from Active downward, and each must be strictly exceeded; a share
        // at or below the rumored threshold stays None.
        if (oppositionPopulationPercentage > oppositionData.oppositionActivePercentageThreshold)
        {
            result = OppositionStage.Active;
        }
        else if (oppositionPopulationPercentage > oppositionData.oppositionDangerousPercentageThreshold)
        {
            result = OppositionStage.Dangerous;
        }
        else if (oppositionPopulationPercentage > oppositionData.oppositionRumoredPercentageThreshold)
        {
            result = OppositionStage.Rumored;
        }
        return result;
    }

    /// <summary>
    /// Scans from the deepest level up and picks a random NPC from the first non-empty one, which
    /// skips levels RedistributeMembers left empty. Random.Range with int arguments excludes the
    /// upper bound. Returns null when every level is empty.
    /// </summary>
    private ActiveNPC GetRandomLowestLevelMember()
    {
        for (int i = oppositionHierarchyLevels.Count - 1; i >= 0; i--)
        {
            List<ActiveNPC> members = oppositionHierarchyLevels[i].levelMembers;
            if (members.Count > 0)
            {
                return members[UnityEngine.Random.Range(0, members.Count)];
            }
        }
        return null;
    }

    /// <summary>
    /// Acts only when the computed stage differs from the stored one, and notifies only when it
    /// exceeds notifiedOppositionStage in enum order, so a stage reached again after a drop stays
    /// silent until SoftDismantle. Only Rumored and Dangerous have notifications, so a jump
    /// straight to Active is recorded without one. Example: None to Rumored notifies, back to None
    /// and up to Rumored again does not, then Dangerous notifies.
    /// </summary>
    private void ValidateAndTriggerNotificationsForOppositionLevel()
    {
        OppositionStage oppositionStageCalculated = CalculateOppositionStage();

        if (oppositionStageCalculated != this.oppositionStage)
        {
            if (oppositionStageCalculated > notifiedOppositionStage)
            {
                notifiedOppositionStage = oppositionStageCalculated;

                switch (oppositionGroupType)
                {
                    case OppositionGroupTypes.Resistance:
                        {
                            switch (notifiedOppositionStage)
                            {
                                case OppositionStage.Rumored:
                                    {
                                        NotificationManager.instance.TriggerNotification(NotificationName.ResistanceRumored, NotificationContextTypeName.Default);
                                        break;
                                    }
                                case OppositionStage.Dangerous:
                                    {
                                        // The dangerous notification targets a random member of
                                        // the deepest filled level.
                                        NotificationManager.instance.TriggerNotification(NotificationName.ResistanceDangerous, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { GetRandomLowestLevelMember() });
                                        break;
                                    }
                            }
                            break;
                        }
                    case OppositionGroupTypes.Coup:
                        {
                            switch (notifiedOppositionStage)
                            {
                                case OppositionStage.Rumored:
                                    {
                                        NotificationManager.instance.TriggerNotification(NotificationName.CoupRumored, NotificationContextTypeName.Default);
                                        break;
                                    }
                                case OppositionStage.Dangerous:
                                    {
                                        NotificationManager.instance.TriggerNotification(NotificationName.CoupDangerous, NotificationContextTypeName.Default, null, new List<INotificationTarget>() { GetRandomLowestLevelMember() });
                                        break;
                                    }
                            }
                            break;
                        }
                }
            }
            // The stage is stored on every change, including drops, even when no notification
            // fires.
            this.oppositionStage = oppositionStageCalculated;
        }
    }

    /// <summary>
    /// Per-member values captured once before sorting, so the comparer reads plain fields;
    /// isLeaderFamily is 1 or 0.
    /// </summary>
    private struct OppositionNPCSortData
    {
        public ActiveNPC member;
        public uint birthTime;
        public int isLeaderFamily;
        public uint joinTimestamp;
    }

    /// <summary>
    /// Splits members into supporters and others, and reports whether the supporter share strictly
    /// exceeds the type's proceed threshold. A resistance member supports when its current AI goal
    /// is GPrepareForUprising; a coup member supports when OppositionManager judges its happiness
    /// condition for joining met. Example: 7 of 10 supporting against 0.6 gives 0.7, so the result
    /// is true. An empty group divides 0 by 0, giving NaN, and returns false.
    /// </summary>
    public bool IsAboveResolveThreshold(out List<ActiveNPC> supportingNPCs, out List<ActiveNPC> nonSupportingNPCs)
    {
        supportingNPCs = new List<ActiveNPC>();
        nonSupportingNPCs = new List<ActiveNPC>();

        switch (oppositionGroupType)
        {
            case OppositionGroupTypes.Resistance:
                {
                    foreach (var member in oppositionMembersSet)
                    {
                        //NOTE - Goal check could eventually be a list of possible goals, but final object remains accessing the inductor class type.
                        if (member.AIAgent.currentGoal is GPrepareForUprising)
                        {
                            supportingNPCs.Add(member);
                        }
                        else
                        {
                            nonSupportingNPCs.Add(member);
                        }
                    }
                    return ((float)supportingNPCs.Count / oppositionMembersSet.Count) > OppositionManager.instance.oppositionData.proceedWithRevolutionThreshold;
                }
            case OppositionGroupTypes.Coup:
                {
                    foreach (var member in oppositionMembersSet)
                    {
                        if (OppositionManager.instance.NPCMeetsHappinessConditionToJoinOpposition(member) || OppositionManager.instance.NPCMeetsHappinessConditionToJoinOpposition(member))
                        {
                            supportingNPCs.Add(member);
                        }
                        else
                        {
                            nonSupportingNPCs.Add(member);
                        }
                    }
                    return ((float)supportingNPCs.Count / oppositionMembersSet.Count) > OppositionManager.instance.oppositionData.proceedWithCoupThreshold;
                }
        }
        return false;
    }

    /// <summary>
    /// Acts only for a resistance in the Active stage, on a trigger day, before any event has
    /// started. Passing the prepare hour announces the gathering; passing the start hour runs the
    /// resolve check, which either starts the event or breaks up the attempt.
    /// </summary>
    public void OnHourTick(uint hour, uint deltaHours)
    {
        if (this.oppositionStage == OppositionStage.Active)
        {
            if (oppositionGroupType == OppositionGroupTypes.Resistance)
            {
                if (!isOppositionEventActive && isOppositionTriggerDay && WorldTime.HourWasPassed(hour, deltaHours, OppositionManager.instance.oppositionData.uprisingPrepareHour))
                {
                    NotificationManager.instance.TriggerNotification(NotificationName.UprisingGathers, NotificationContextTypeName.Default);
                }

                //NOTE - More events might be conditions for an uprising in the future.
                if (!isOppositionEventActive && isOppositionTriggerDay && WorldTime.HourWasPassed(hour, deltaHours, OppositionManager.instance.oppositionData.uprisingStartHour))
                {
                    if (IsAboveResolveThreshold(out List<ActiveNPC> supportingNPCs, out List<ActiveNPC> nonSupportingNPCs))
                    {
                        SetOppositionEventActive();
                    }
                    else
                    {
                        // On failure, each supporter also leaves with
                        // leaveOppositionOnUprisingFailureChance, joining the non-supporters who
                        // are removed below.
                        foreach (var supportingNPC in supportingNPCs)
                        {
                            //NOTE - Chance selected members to bail. Naturally, few should do this, even if the prepare for uprising goal didn't get tiggered (low resolve resulting in members not joining that goal group)
                            //       Means this happens if (this member did not collect resources AND this member was not selected by the project lead to participate)
                            if (MathUtils.RollChance(OppositionManager.instance.oppositionData.leaveOppositionOnUprisingFailureChance))
                            {
                                nonSupportingNPCs.Add(supportingNPC);
                            }
                        }
                        NotificationManager.instance.TriggerNotification(NotificationName.ResistanceDismantled, NotificationContextTypeName.Default);
                        // SoftDismantle runs first. It clears the trigger day so the check cannot
                        // repeat that day, and it resets notifiedOppositionStage, so the
                        // redistribution inside TryRemoveMembers may notify again for the stage
                        // the remaining members reach. If nobody is removed, the stage stays None
                        // until the next membership change.
                        this.SoftDismantle();
                        this.TryRemoveMembers(nonSupportingNPCs);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only touches the flag while the stage is Active. A resistance is flagged on every such
    /// morning; a coup only on a public hearing day, and the flag is cleared otherwise.
    /// </summary>
    public void TryTriggerOppositionDay()
    {
        if (this.oppositionStage == OppositionStage.Active)
        {
            switch (oppositionGroupType)
            {
                case OppositionGroupTypes.Resistance:
                    {
                        this.isOppositionTriggerDay = true;
                        break;
                    }
                case OppositionGroupTypes.Coup:
                    {
                        if (PublicHearingManager.instance.IsPublicHearingDay())
                        {
                            this.isOppositionTriggerDay = true;
                        }
                        else
                        {
                            this.isOppositionTriggerDay = false;
                        }
                        break;
                    }
            }
        }
    }

    public List<ActiveNPC> GetMembers()
    {
        // Returns a copy, so callers can change it or pass it to TryRemoveMembers without altering
        // the set while it is being read.
        return new List<ActiveNPC>(oppositionMembersSet);
    }

    /// <summary>
    /// Records the member count that TryRemoveMember's surrender ratio is measured against; calling
    /// this again resets that baseline.
    /// </summary>
    public void SetOppositionEventActive()
    {
        this.isOppositionEventActive = true;
        membersOnOppositionEventActiveStart = oppositionMembersSet.Count;
    }

    public bool ShouldPlanForOpposition()
    {
        return shouldPlanForOpposition;
    }

    /// <summary>
    /// Runs once per early morning: refreshes the trigger day, then re-rolls the daily chance that
    /// the group should plan, whatever its stage.
    /// </summary>
    public void OnEarlyMorningStartTick(uint day, uint deltaDays)
    {
        TryTriggerOppositionDay();
        shouldPlanForOpposition = MathUtils.RollChance(OppositionManager.instance.oppositionData.planFutureVisualGoalDailyChance);
    }

}
