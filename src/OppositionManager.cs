/*
 * Tracks two opposition groups, Resistance and Coup, keyed by OppositionGroupTypes, and decides
 * which NPCs join them, how they are discovered, and when they are culled or dismantled. An NPC's
 * group follows from its family business: artisan families map to Coup, peasant families to
 * Resistance, and anything else to Undefined, which has no dictionary entry, so several lookups
 * check for Undefined first. Membership, hierarchy and event state live in each OppositionGroup,
 * and the manager routes save data, world ticks and NPC events to them. Awake builds the groups,
 * and AfterLoadingFinished later subscribes the event handlers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds one OppositionGroupSaveData per group as produced by Serialize; loading matches entries by
/// their stored group type, not by list position.
/// </summary>
[System.Serializable]
public class OppositionManagerSaveData : ISerializableItem
{
    public List<OppositionGroupSaveData> oppositionGroupSaveData;
}

public class OppositionManager : MonoBehaviour, ISerializable
{
    /// <summary>
    /// Tuning values read by the join checks, the inclination roll and the uprising timing:
    /// happiness and ruler-relationship thresholds, inclination probabilities and uprising hours.
    /// </summary>
    public OppositionData oppositionData;

    /// <summary>
    /// Set in Awake, so every static access through instance needs that Awake to have run.
    /// </summary>
    public static OppositionManager instance;
    /// <summary>
    /// Has only the Resistance and Coup keys, filled in Awake; Undefined is never a key, so
    /// indexing with it throws KeyNotFoundException.
    /// </summary>
    public Dictionary<OppositionGroupTypes, OppositionGroup> oppositionGroups;

    private void Awake()
    {
        instance = this;
        oppositionGroups = new Dictionary<OppositionGroupTypes, OppositionGroup>();
        oppositionGroups.Add(OppositionGroupTypes.Resistance, new OppositionGroup(OppositionGroupTypes.Resistance));
        oppositionGroups.Add(OppositionGroupTypes.Coup, new OppositionGroup(OppositionGroupTypes.Coup));            
    }

    /// <summary>
    /// Casts each group's Serialize result to OppositionGroupSaveData, so OppositionGroup.Serialize
    /// must return that type or the cast throws InvalidCastException.
    /// </summary>
    public ISerializableItem Serialize()
    {
        OppositionManagerSaveData returnValue = new OppositionManagerSaveData();
        returnValue.oppositionGroupSaveData = new List<OppositionGroupSaveData>();
        foreach(KeyValuePair<OppositionGroupTypes, OppositionGroup> oppositionGroupKeyValuePair in oppositionGroups)
        {
            returnValue.oppositionGroupSaveData.Add((OppositionGroupSaveData)oppositionGroupKeyValuePair.Value.Serialize());
        }
        return returnValue;
    }

    /// <summary>
    /// Null save data ends the coroutine without touching any group. Each group's own LoadSaveData
    /// coroutine is advanced by a single MoveNext rather than yielded, so only its part before its
    /// first yield runs here. Entries whose stored type has no group are skipped.
    /// </summary>
    public IEnumerator LoadSaveData(ISerializableItem saveData)
    {
        if (saveData == null)
        {
            yield break;
        }
        OppositionManagerSaveData oppositionManagerSaveData = (OppositionManagerSaveData)saveData;
        foreach (OppositionGroupSaveData oppositionGroupSaveData in oppositionManagerSaveData.oppositionGroupSaveData)
        {
            OppositionGroupTypes groupTypes = (OppositionGroupTypes)oppositionGroupSaveData.oppositionGroupType;
            OppositionGroup oppositionGroup;
            if(oppositionGroups.TryGetValue(groupTypes, out oppositionGroup))
            {
                oppositionGroup.LoadSaveData(oppositionGroupSaveData).MoveNext();
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Mirrors LoadSaveData for the bind pass: null data is ignored, unknown types are skipped, and
    /// each group's BindSaveData is advanced once with MoveNext.
    /// </summary>
    public IEnumerator BindSaveData(ISerializableItem saveData)
    {
        if (saveData == null)
        {
            yield break;
        }
        OppositionManagerSaveData oppositionManagerSaveData = (OppositionManagerSaveData)saveData;
        foreach (OppositionGroupSaveData oppositionGroupSaveData in oppositionManagerSaveData.oppositionGroupSaveData)
        {
            OppositionGroupTypes groupTypes = (OppositionGroupTypes)oppositionGroupSaveData.oppositionGroupType;
            OppositionGroup oppositionGroup;
            if (oppositionGroups.TryGetValue(groupTypes, out oppositionGroup))
            {
                oppositionGroup.BindSaveData(oppositionGroupSaveData).MoveNext();
            }
        }
        yield return 0;
    }

    /// <summary>
    /// Finishes each group's loading first, then subscribes to NPC and time events; because the
    /// subscriptions happen here and not in Awake, no death, member-removal, owner-change or tick
    /// callback reaches the groups before loading finishes. NPCManager.instance and
    /// GameManager.instance must already exist.
    /// </summary>
    public IEnumerator AfterLoadingFinished()
    {
        foreach(KeyValuePair<OppositionGroupTypes, OppositionGroup> oppositionGroupKeyValuePair in oppositionGroups)
        {
            oppositionGroupKeyValuePair.Value.AfterLoadingFinished().MoveNext();
        }
        NPCManager.instance.OnWorldOrganizationOwnerChanged.AddListener(OnOrganizationOwnerChange);
        NPCManager.instance.OnActiveNPCDeathWithFamily.AddListener(OnActiveNPCDeathWithFamily);
        NPCManager.instance.OnActiveOrganizationMemberRemoved.AddListener(OnActiveOrganizationMemberRemoved);
        GameManager.instance.onEarlyMorningStartTick.AddListener(OnEarlyMorningStartTick);
        GameManager.instance.onHourTick.AddListener(OnHourTick);
        yield return 0;
    }

    /// <summary>
    /// New games need nothing beyond the empty groups Awake already created.
    /// </summary>
    public void InitNewGameData() 
    {            
    }

    /// <summary>
    /// Returns false for NPCs whose family maps to Undefined, which also avoids indexing the
    /// dictionary with that missing key.
    /// </summary>
    public bool IsInOpposition(ActiveNPC npc)
    {
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(npc);
        if (oppositionGroupType == OppositionGroupTypes.Undefined)
        {
            return false;
        }
        return oppositionGroups[oppositionGroupType].oppositionMembersSet.Contains(npc);
    }

    /// <summary>
    /// Only NPCs in a family business that the player controls or owns pass; AddToOpposition uses
    /// this as its gate.
    /// </summary>
    public bool IsEligibleNPCStatusForOpposition(ActiveNPC activeNpc)
    {
        return activeNpc.GetActiveOrganization().worldOrganization.IsFamilyBusiness() && activeNpc.GetActiveOrganization().IsControlledOrOwnedByPlayer();
    }

    /// <summary>
    /// Passes the three family debuff types combined with bitwise OR in one HasDebuff call; whether
    /// any or all must be present is decided inside HasDebuff.
    /// </summary>
    public bool OrganizationHasFamilyJoinTriggerDebuffs(ActiveOrganization organization)
    {
        return organization.debuffModule.HasDebuff(Debuffs.FamilyDebuffType.FamilyMemberWasExecuted | Debuffs.FamilyDebuffType.FamilyExperiencedSeriousCrime | Debuffs.FamilyDebuffType.FamilyMemberAssassinated);
    }

    /// <summary>
    /// Artisan-class NPCs are compared with the noble threshold and all others with the peasant
    /// one; the comparison is strict, so happiness exactly at the threshold does not qualify.
    /// </summary>
    public bool NPCMeetsHappinessConditionToJoinOpposition(ActiveNPC activeNpc)
    {
        float happiness = activeNpc.GetHappiness();
        bool isNoble = activeNpc.baseNPC.IsArtisanClass();
        return (isNoble && happiness < oppositionData.joinOppositionHappinessThresholdNoble) || (!isNoble && happiness < oppositionData.joinOppositionHappinessThresholdPeasant);
    }

    /// <summary>
    /// Uses the standard ruler relationship value, while RollToBeInclinedForOpposition uses the
    /// normalized one; strictly below the threshold qualifies.
    /// </summary>
    public bool NPCMeetsRulerRelationshipConditionToJoinOpposition(ActiveNPC activeNpc)
    {
        return activeNpc.GetWorldOrganization().GetFamilyRulerRelationshipStandard() < oppositionData.joinOppositionRulerRelationshipThreshold;
    }

    /// <summary>
    /// Any one of four triggers suffices, checked in order with early return: low happiness, a poor
    /// ruler relationship, a trigger family debuff, or, for artisan-class NPCs only, having BadMeal
    /// and BadBed at the same time.
    /// </summary>
    public bool MeetsConditionsToJoinOpposition(ActiveNPC activeNpc)
    {
        //happiness
        if (NPCMeetsHappinessConditionToJoinOpposition(activeNpc))
        {
            return true;
        }

        //ruler relationship
        if (NPCMeetsRulerRelationshipConditionToJoinOpposition(activeNpc))
        {
            return true;
        }

        //family debuffs
        ActiveOrganization organization = activeNpc.GetActiveOrganization();
        if (OrganizationHasFamilyJoinTriggerDebuffs(organization))
        {
            return true;
        }

        //bad meal and bed debuff
        if (activeNpc.baseNPC.IsArtisanClass() && activeNpc.worldNPC.debuffModule.HasDebuff(Debuffs.AgentDebuffType.BadMeal) && activeNpc.worldNPC.debuffModule.HasDebuff(Debuffs.AgentDebuffType.BadBed))
        {
            return true;
        }

        return false;
    }

    public bool RollToBeInclinedForOpposition(ActiveNPC activeNpc)
    {
        ActiveOrganization organization = activeNpc.GetActiveOrganization();
        //probability bonus from family debuffs
        float probabilityBonus = 0f;
        // Every family debuff on the organization adds its own opposition bonus, so several
        // debuffs of one type each count; the sum is added flat to the final chance.
        foreach (KeyValuePair<Debuffs.FamilyDebuffType, List<Debuffs.Debuff<Debuffs.FamilyDebuffType>>> debuffListKeyValuePair in organization.debuffModule.GetDebuffDict())
        {
            foreach (Debuffs.Debuff<Debuffs.FamilyDebuffType> debuff in debuffListKeyValuePair.Value)
            {
                probabilityBonus += debuff.GetOppositionInclinedOnHourProbabilityBonus();
            }
        }

        //plot on an exponential curve (higher exponent = less probable)
        float happiness = activeNpc.GetHappiness();
        float rulerRelationship = organization.worldOrganization.GetFamilyRulerRelationshipNormalized();
        // Happiness in units of the class threshold: 1.0 means exactly at the threshold. When the
        // product of both factors exceeds 1, the variable term below turns negative and lowers the
        // chance under the base share.
        float happinessFactor = happiness / (activeNpc.baseNPC.IsArtisanClass() ? oppositionData.joinOppositionHappinessThresholdNoble : oppositionData.joinOppositionHappinessThresholdPeasant);
        // Divides by the midpoint between the join threshold and 1; with a threshold of 0.2 the
        // divisor is 0.6, so a normalized relationship of 0.3 gives a factor of 0.5.
        float rulerRelationshipFactor = rulerRelationship / ((oppositionData.joinOppositionRulerRelationshipThreshold + 1) / 2f);
        // Chance = base share of the max probability + remaining share scaled by (1 -
        // happinessFactor * rulerRelationshipFactor) + bonus. Example: base rate 0.5, max 0.1,
        // happinessFactor 0.5, rulerRelationshipFactor 1 gives 0.05 + 0.5 * 0.1 * 0.5 = 0.075,
        // plus the debuff bonus.
        return MathUtils.RollChance(oppositionData.oppositionInclinedBaseProbabilityRate * oppositionData.maxOppositionInclinedOnHourProbability + (1 - oppositionData.oppositionInclinedBaseProbabilityRate) * oppositionData.maxOppositionInclinedOnHourProbability * (1 - happinessFactor * rulerRelationshipFactor) + probabilityBonus);
    }

    /// <summary>
    /// Artisan is checked before peasant, so an organization that satisfies both maps to Coup.
    /// </summary>
    public OppositionGroupTypes GetBelongingOppositionGroupType(ActiveOrganization organization)
    {
        if (organization.worldOrganization.IsArtisanFamilyBusiness())
        {
            return OppositionGroupTypes.Coup;
        }
        else if (organization.worldOrganization.IsPeasantFamilyBusiness())
        {
            return OppositionGroupTypes.Resistance;
        }
        return OppositionGroupTypes.Undefined;
    }

    public OppositionGroupTypes GetBelongingOppositionGroupType(ActiveNPC activeNpc)
    {
        ActiveOrganization organization = activeNpc.GetActiveOrganization();
        return GetBelongingOppositionGroupType(organization);
    }

    /// <summary>
    /// Adds the NPC only while the group has no members at all; otherwise nothing happens. Neither
    /// eligibility nor Undefined is checked here.
    /// </summary>
    public void TryAddAsLeaderForOpposition(ActiveNPC activeNpc)
    {
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(activeNpc);
        OppositionGroup oppositionGroup = oppositionGroups[oppositionGroupType];

        if (oppositionGroup.oppositionMembersSet.Count == 0)
        {
            //add leader
            oppositionGroup.AddMember(activeNpc);
        }
    }

    /// <summary>
    /// After the eligibility gate, adds the NPC and, when triggerFamilyJoin is set, pulls in
    /// inclined family members not yet in the opposition. The recursive calls pass false, so the
    /// cascade stays one level deep and the family is walked only once.
    /// </summary>
    public void AddToOpposition(ActiveNPC activeNpc, bool triggerFamilyJoin)
    {
        if (!IsEligibleNPCStatusForOpposition(activeNpc))
        {
            return;
        }
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(activeNpc);
        oppositionGroups[oppositionGroupType].AddMember(activeNpc);
        if (triggerFamilyJoin)
        {
            foreach (ActiveNPC familyMember in activeNpc.GetActiveOrganization().GetActiveMembers())
            {
                if (familyMember.IsInclinedForOpposition() && !IsInOpposition(familyMember))
                {
                    AddToOpposition(familyMember, false);
                }
            }
        }
    }

    /// <summary>
    /// Both membership flags are read before any add, so an NPC who joins in the first branch does
    /// not count as a member for the second; each NPC joins only if the other was already in, and
    /// brings its inclined family along.
    /// </summary>
    public void TryTriggerJoinOppositionBySocialInteraction(ActiveNPC firstNPC, ActiveNPC secondNPC)
    {
        bool firstNPCIsInOpposition = IsInOpposition(firstNPC);
        bool secondNPCIsInOpposition = IsInOpposition(secondNPC);
        if (firstNPC.IsInclinedForOpposition() && !firstNPCIsInOpposition && secondNPCIsInOpposition)
        {
            AddToOpposition(firstNPC, true);
        }
        if (secondNPC.IsInclinedForOpposition() && !secondNPCIsInOpposition && firstNPCIsInOpposition)
        {
            AddToOpposition(secondNPC, true);
        }
    }

    /// <summary>
    /// Organization-wide variant: each inclined non-member joins with triggerFamilyJoin false,
    /// since this loop already covers the whole family.
    /// </summary>
    public void TryTriggerJoinOppositionByFamilyDebuffs(ActiveOrganization activeOrganization)
    {
        if(OrganizationHasFamilyJoinTriggerDebuffs(activeOrganization))
        {
            foreach(ActiveNPC activeNpc in activeOrganization.GetActiveMembers())
            {
                if (activeNpc.IsInclinedForOpposition() && !IsInOpposition(activeNpc))
                {
                    AddToOpposition(activeNpc, false);
                }
            }
        }
    }

    /// <summary>
    /// Single-NPC variant; passes true so the NPC's inclined family follows it in.
    /// </summary>
    public void TryTriggerJoinOppositionByFamilyDebuffs(ActiveNPC activeNpc)
    {
        ActiveOrganization organization = activeNpc.GetActiveOrganization();
        if(OrganizationHasFamilyJoinTriggerDebuffs(organization) && activeNpc.IsInclinedForOpposition() && !IsInOpposition(activeNpc))
        {
            AddToOpposition(activeNpc, true);
        }
    }

    /// <summary>
    /// Reads the value last written by TryProgressAndGetOppositionOrganizationHint.
    /// </summary>
    public int GetHighestDiscoveryLevel(OppositionGroupTypes oppositionGroupTypes)
    {
        return oppositionGroups[oppositionGroupTypes].highestDiscoveredLevel;
    }

    //returns 1 for leaders, increments by one for each level below leadership, returns 0 if npc is not an opposition member
    public int GetMemberInvolvementLevel(ActiveNPC activeNpc)
    {
        OppositionGroupTypes oppositionGroupTypes = GetBelongingOppositionGroupType(activeNpc);
        return oppositionGroups[oppositionGroupTypes].GetMemberInvolvementLevel(activeNpc);
    }

    //returns the smallest involvement level among the family's members, 0 for families without opposition members
    public int GetHighestOppositionInvolvementLevel(ActiveOrganization activeOrganization)
    {
        // Zero means no member has been seen yet, so the first nonzero level seeds the result and
        // later ones take the minimum. Example: member levels 0, 3, 2 yield 2.
        int highestInvolvementLevel = 0;
        foreach(ActiveNPC activeNpc in activeOrganization.GetActiveMembers())
        {
            int involvementLevel = instance.GetMemberInvolvementLevel(activeNpc);
            if (involvementLevel != 0)
            {
                if (highestInvolvementLevel == 0)
                {
                    highestInvolvementLevel = involvementLevel;
                }
                else
                {
                    highestInvolvementLevel = Mathf.Min(highestInvolvementLevel, involvementLevel);
                }
            }
        }
        return highestInvolvementLevel;
    }

    //returns the largest involvement level among the family's members, 0 for families without opposition members
    public int GetLowestOppositionInvolvementLevel(ActiveOrganization activeOrganization)
    {
        // Same zero-seeded scan as above but keeping the maximum. Example: member levels 0, 3, 2
        // yield 3.
        int lowestInvolvementLevel = 0;
        foreach (ActiveNPC activeNpc in activeOrganization.GetActiveMembers())
        {
            int involvementLevel = instance.GetMemberInvolvementLevel(activeNpc);
            if (involvementLevel != 0)
            {
                if (lowestInvolvementLevel == 0)
                {
                    lowestInvolvementLevel = involvementLevel;
                }
                else
                {
                    lowestInvolvementLevel = Mathf.Max(lowestInvolvementLevel, involvementLevel);
                }
            }
        }
        return lowestInvolvementLevel;
    }

    /// <summary>
    /// Derives a discovery level for the organization's group and may pick one other organization
    /// as a hint. The organization's deepest member level lowers the group's
    /// discoveryProgressionLevel, then hierarchy indices are searched for an undiscovered or
    /// changed organization, and the final level is always stored in highestDiscoveredLevel.
    /// </summary>
    public BaseOrganization TryProgressAndGetOppositionOrganizationHint(ActiveOrganization activeOrganization)
    {
        OppositionGroupTypes oppositionGroupTypes = GetBelongingOppositionGroupType(activeOrganization);
        OppositionGroup oppositionGroup = oppositionGroups[oppositionGroupTypes];

        int discoveryLevel = oppositionGroup.discoveryProgressionLevel;
        //get lowest involvement level
        int involvementLevel = GetLowestOppositionInvolvementLevel(activeOrganization);
        // Example: progression level 0 and deepest member level 3 give 3; progression 2 and member
        // level 3 give 2. Without members in the group, discoveryLevel keeps the progression value
        // and no hint is searched.
        if (involvementLevel != 0)
        {
            if(discoveryLevel == 0)
            {
                discoveryLevel = involvementLevel;
            }
            else
            {
                discoveryLevel = Mathf.Min(discoveryLevel, involvementLevel);
            }
            // The stat is set on every call that finds opposition members in the organization, not
            // only the first.
            Achievements.AchievementConnectionManager.instance.SetIntStat(Achievements.StatAPIName.OppositionGroupDiscovered, 1);
        }

        BaseOrganization newHintOrganization = null;
        if (involvementLevel != 0 && discoveryLevel > 0)
        {
            // The first member at index 0 is treated as the head; if the investigated organization
            // owns it, no hint is produced, but highestDiscoveredLevel is still updated below.
            if (oppositionGroup.oppositionHierarchyLevels.Count > 0 && oppositionGroup.oppositionHierarchyLevels[0].levelMembers.Count > 0 && oppositionGroup.oppositionHierarchyLevels[0].levelMembers[0].GetActiveOrganization() == activeOrganization)
            {
                //we know the head organization
                //do nothing
            }
            else
            {
                //reveal new organization until all of the higher levels are already added
                for (int i = discoveryLevel - 1; i > 0; --i)
                {
                    // Each pass collects the distinct other organizations with members at
                    // hierarchy index i; the HashSet drops duplicates when one family has several
                    // members there. Example: discoveryLevel 3 scans index 2, then index 1; index
                    // 0 is never scanned in this loop.
                    HashSet<ActiveOrganization> potentialNewOrganizations = new HashSet<ActiveOrganization>();
                    foreach (ActiveNPC npcAtQueriedLevel in oppositionGroup.oppositionHierarchyLevels[i].levelMembers)
                    {
                        if (npcAtQueriedLevel.GetActiveOrganization() != activeOrganization)
                        {
                            potentialNewOrganizations.Add(npcAtQueriedLevel.GetActiveOrganization());
                        }
                    }

                    //get organizations that has not been discovered or has an updated involvement level
                    List<ActiveOrganization> eligibleOrganizations = new List<ActiveOrganization>();
                    foreach (ActiveOrganization organization in potentialNewOrganizations)
                    {
                        // An already discovered organization is offered again only when its
                        // current highest involvement differs from its last intelligence report;
                        // with no report, the null never equals an int, so it stays eligible.
                        if (oppositionGroup.discoveredOrganizations.Contains(organization.baseOrganization))
                        {
                            int? lastReportedHighestInvoLevel = organization.GetLastOrganizationIntelligenceReport()?.highestOppositionInvolvementLevel;
                            int currentInvolvementLevel = GetHighestOppositionInvolvementLevel(organization);

                            if (lastReportedHighestInvoLevel == currentInvolvementLevel)
                            {
                                continue;
                            }
                        }
                        eligibleOrganizations.Add(organization);
                    }

                    if (eligibleOrganizations.Count > 0)
                    {
                        // The int overload of Random.Range excludes its max, so the index stays
                        // within the list; stopping at the first index with candidates gives the
                        // hint nearest the starting index.
                        int randomIndex = UnityEngine.Random.Range(0, eligibleOrganizations.Count);
                        newHintOrganization = eligibleOrganizations[randomIndex].baseOrganization;
                        discoveryLevel = i;
                        break;
                    }
                }
            }
        }
        
        // Written even when no hint is found, so a level lowered in the first step persists.
        oppositionGroup.highestDiscoveredLevel = discoveryLevel;
        return newHintOrganization;
    }

    /// <summary>
    /// Each member of the expelled family is checked, and only a leader among them dismantles its
    /// group.
    /// </summary>
    public void TryDismantleOppositionByExpelled(ActiveOrganization expelledActiveOrganization)
    {
        foreach(ActiveNPC activeNpc in expelledActiveOrganization.GetActiveMembers())
        {
            TryDismantleOpposition(activeNpc);
        }
    }

    /// <summary>
    /// Assassination or execution of the group leader dismantles the whole group; this leader check
    /// runs before TryRemoveMember. Any other death only removes the NPC from its group.
    /// </summary>
    private void OnActiveNPCDeathWithFamily(ActiveNPC activeNpc, AIAgentDamageType damageType)
    {
        if(damageType == AIAgentDamageType.Assassination || damageType == AIAgentDamageType.Execution)
        {
            TryDismantleOpposition(activeNpc);
        }
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(activeNpc);
        if (oppositionGroupType != OppositionGroupTypes.Undefined)
        {
            oppositionGroups[oppositionGroupType].TryRemoveMember(activeNpc);
        }
    }

    private void OnActiveOrganizationMemberRemoved(ActiveOrganization activeOrganization, ActiveNPC activeNpc)
    {
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(activeNpc);
        if (oppositionGroupType != OppositionGroupTypes.Undefined)
        {
            oppositionGroups[oppositionGroupType].TryRemoveMember(activeNpc);
        }
    }

    /// <summary>
    /// When a family's owner becomes anything other than Settlement, all its active members are
    /// dropped from their group; families without an active organization are skipped.
    /// </summary>
    private void OnOrganizationOwnerChange(WorldOrganization worldOrganization)
    {
        if (worldOrganization.GetOrganizationOwner() != OrganizationOwner.Settlement && worldOrganization.HasActiveOrganization())
        {
            OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(worldOrganization.activeOrganization);
            if (oppositionGroupType != OppositionGroupTypes.Undefined)
            {
                oppositionGroups[oppositionGroupType].TryRemoveMembers(worldOrganization?.activeOrganization.GetActiveMembers());
            }
        }
    }

    /// <summary>
    /// Dismantling happens only when the NPC is its group's current leader; other members are
    /// ignored.
    /// </summary>
    public void TryDismantleOpposition(ActiveNPC activeNpc)
    {
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(activeNpc);
        if(oppositionGroupType != OppositionGroupTypes.Undefined)
        {
            if (activeNpc == oppositionGroups[oppositionGroupType].GetOppositionLeader())
            {
                DismantleOppositionGroup(oppositionGroupType);
            }
        }
    }

    //culls npcs below assassinated npc level (if level is 0, does nothing)
    public void TryCullOpposition(OppositionGroupTypes oppositionGroupType, int assassinatedOppositionGroupLevel)
    {
        // An Undefined type is ignored as well, since it has no group.
        if (oppositionGroupType != OppositionGroupTypes.Undefined && assassinatedOppositionGroupLevel != 0)
        {
            oppositionGroups[oppositionGroupType].TryCullGroupByLevel(assassinatedOppositionGroupLevel);
        }
    }

    /// <summary>
    /// Dismantles the group first, then raises the matching notification; the switch has no case
    /// for Undefined.
    /// </summary>
    private void DismantleOppositionGroup(OppositionGroupTypes oppositionGroupTypes)
    {
        oppositionGroups[oppositionGroupTypes].Dismantle();
        switch (oppositionGroupTypes)
        {
            case OppositionGroupTypes.Resistance:
                NotificationManager.instance.TriggerNotification(NotificationName.ResistanceDismantled, NotificationContextTypeName.Default, null, null);
                break;
            case OppositionGroupTypes.Coup:
                NotificationManager.instance.TriggerNotification(NotificationName.CoupDismantled, NotificationContextTypeName.Default, null, null);
                break;
        }
    }

    /// <summary>
    /// Forwards the day tick with its arguments unchanged to each group in dictionary order.
    /// </summary>
    private void OnEarlyMorningStartTick(uint day, uint deltaDays)
    {
        foreach (KeyValuePair<OppositionGroupTypes, OppositionGroup> oppositionGroupKeyValuePair in oppositionGroups)
        {
            oppositionGroupKeyValuePair.Value.OnEarlyMorningStartTick(day, deltaDays);
        }
    }

    private void OnHourTick(uint hour, uint deltaHours)
    {
        foreach (KeyValuePair<OppositionGroupTypes, OppositionGroup> oppositionGroupKeyValuePair in oppositionGroups)
        {
            oppositionGroupKeyValuePair.Value.OnHourTick(hour, deltaHours);
        }
    }

    /// <summary>
    /// Only the Resistance group is consulted: true on its trigger day, before its event is active,
    /// while the current hour lies in the window from uprisingPrepareHour to uprisingStartHour as
    /// WorldTime.IsWithinHours defines it.
    /// </summary>
    public bool IsUprisingPrepareTime()
    {
        OppositionGroupTypes oppositionGroupTypes = OppositionGroupTypes.Resistance;
        uint currentHour = WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime());
        return oppositionGroups[oppositionGroupTypes].isOppositionTriggerDay && !oppositionGroups[oppositionGroupTypes].isOppositionEventActive && WorldTime.IsWithinHours(currentHour, oppositionData.uprisingPrepareHour, oppositionData.uprisingStartHour);
    }

    public bool IsOppositionEventActive(OppositionGroupTypes oppositionGroupTypes)
    {
        return oppositionGroups[oppositionGroupTypes].isOppositionEventActive;
    }

    /// <summary>
    /// Offence requires a Resistance member who still meets the happiness or ruler-relationship
    /// condition at call time; family debuffs alone do not count.
    /// </summary>
    public bool ShouldParticipateInUprisingInOffence(ActiveNPC npc)
    {
        return GetBelongingOppositionGroupType(npc) == OppositionGroupTypes.Resistance && IsInOpposition(npc) && (NPCMeetsHappinessConditionToJoinOpposition(npc) || NPCMeetsRulerRelationshipConditionToJoinOpposition(npc));
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the NPC must belong to the ruling organization and
    /// either be a ruling member, or not be unhappy enough to join while having a positive private
    /// pay target distance.
    /// </summary>
    public bool ShouldParticipateInUprisingInDefence(ActiveNPC npc)
    {
        return npc.GetActiveOrganization().worldOrganization.IsRulingOrganization() && (npc.IsRulingMember() || !NPCMeetsHappinessConditionToJoinOpposition(npc) && npc.GetDemesnePrivatePayTargetDistance() > 0);
    }

    /// <summary>
    /// Coup members prepare only on the group's trigger day, before its event is active, and only
    /// while the public hearing is being prepared and still has encounters left.
    /// </summary>
    public bool ShouldPrepareForCoup(ActiveNPC npc)
    {
        OppositionGroupTypes oppositionGroupTypes = GetBelongingOppositionGroupType(npc);
        return oppositionGroupTypes == OppositionGroupTypes.Coup && IsInOpposition(npc) && (oppositionGroups[oppositionGroupTypes].isOppositionTriggerDay && !oppositionGroups[oppositionGroupTypes].isOppositionEventActive && PublicHearingManager.instance.ShouldPrepareForPublicHearing() && PublicHearingManager.instance.RemainingEncountersExist());
    }

    public bool ShouldParticipateInCoupInOffence(ActiveNPC npc)
    {
        return GetBelongingOppositionGroupType(npc) == OppositionGroupTypes.Coup && IsInOpposition(npc);
    }

    public bool ShouldParticipateInCoupInDefence(ActiveNPC npc)
    {
        return npc.IsRulingMember();
    }

    public void PresentPublicHearingCoupIssue(ActiveNPC npc)
    {
        // Both out lists are discarded; only whether the Coup group is above its resolve threshold
        // chooses CoupDetat over TooSlowToAct.
        if(oppositionGroups[OppositionGroupTypes.Coup].IsAboveResolveThreshold(out List<ActiveNPC> _, out List<ActiveNPC> _))
        {
            PublicHearingManager.instance.PresentPublicHearingIssue(npc, PublicHearingEncounterName.CoupDetat);
        }
        else
        {
            PublicHearingManager.instance.PresentPublicHearingIssue(npc, PublicHearingEncounterName.TooSlowToAct);
        }
    }

    public bool IsOppositionInActiveState(OppositionGroupTypes oppositionGroupTypes)
    {
        return oppositionGroups[oppositionGroupTypes].oppositionStage == OppositionStage.Active;
    }

    /// <summary>
    /// Returns null for NPCs whose family maps to no group.
    /// </summary>
    public ActiveNPC GetOppositionLeaderForNPC(ActiveNPC npc)
    {
        OppositionGroupTypes oppositionGroupTypes = GetBelongingOppositionGroupType(npc);
        if(oppositionGroupTypes != OppositionGroupTypes.Undefined)
        {
            return oppositionGroups[oppositionGroupTypes].GetOppositionLeader();
        }
        return null;
    }

    /// <summary>
    /// Returns a fresh empty list for Undefined; otherwise whatever the group's GetMembers returns.
    /// </summary>
    public List<ActiveNPC> GetOppositionMembers(ActiveNPC activeNpc)
    {
        OppositionGroupTypes oppositionGroupType = GetBelongingOppositionGroupType(activeNpc);
        if (oppositionGroupType == OppositionGroupTypes.Undefined)
        {
            return new List<ActiveNPC>();
        }
        return oppositionGroups[oppositionGroupType].GetMembers();
    }

    public void SetOppositionGroupActive(OppositionGroupTypes oppositionGroupTypes)
    {
        oppositionGroups[oppositionGroupTypes].SetOppositionEventActive();
    }

    public bool ShouldPlanForOpposition(ActiveNPC npc)
    {
        OppositionGroupTypes oppositionGroupTypes = GetBelongingOppositionGroupType(npc);
        return oppositionGroupTypes != OppositionGroupTypes.Undefined && oppositionGroups[oppositionGroupTypes].ShouldPlanForOpposition();
    }
}
