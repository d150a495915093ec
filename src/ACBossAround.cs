/*
 * Lets an important NPC walk up to a subordinate, stay near them for a while and leave them either
 * Motivated or Resentful. The planner first calls TryCalculateContext, which either keeps a stored
 * target that is still valid or checks, by role, whether any candidate exists. That step only
 * reports availability. TryGetValidTargets then picks an actual target by role, using a shuffled,
 * weighted search order, stores it on the NPC and returns walk-to locations near it.
 * ExecuteActivitySteps reads the stored target back, waits until the NPC's boss-around timer
 * finishes while the target stays close, and rolls the outcome. Every role's candidate filtering
 * goes through CanBeBossedAround, using squared distances.
 */
using Debuffs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GOAPPlanner;

public class ACBossAround : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACBossAround(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", ActivityLaborCategory.None)
    {
        // The state effect lets the planner chain this activity, and weight 5 is passed into every
        // GOAPEdge this class builds.
        AddStateEffect("NPC_bossAround");
        weight = 5;
        baseExecutionTime = 1800;
    }

    /// <summary>
    /// Returns false for every targetable, so no target is accepted through base validation. The
    /// walk-to locations come from TryGetValidTargets instead.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// A candidate must carry neither debuff, be off cooldown and be strictly inside
    /// maxDistanceSqr. maxDistanceSqr is compared with a squared grid distance, so callers pass
    /// the squared config value. For example, with 10 passed in, a target at offset (3,1,0) gives
    /// 9+1=10 and is rejected.
    /// </summary>
    private bool CanBeBossedAround(ActiveNPC npc, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {      
        if (npc.worldNPC.debuffModule.HasDebuff(AgentDebuffType.Resentful | AgentDebuffType.Motivated))
        {
            return false;
        }

        //This NPC is on cooldown to be bossedAround
        if (!WorldTime.TimestampIsDeltaTimeAgo(worldTime, npc.GetLastBossedAroundTargetTimestmap(), bossAroundCooldown))
        {
            return false;
        }

        // The grid difference is an integer vector, so sqrMagnitude is an exact int and no square
        // root is needed.
        Vector3Int dif = (npc.GetPosInGrid() - bossPos);
        return dif.sqrMagnitude < maxDistanceSqr;
    }

    /// <summary>
    /// Answers only whether a ruler has any eligible target, without choosing one. Servant-category
    /// work groups of the ruler's own organization are scanned first. Peasant family businesses are
    /// tried only if no servant qualifies. Unlike TryGetBossAroundTargetForRulerPeasant, this
    /// examines just the first peasant organization after shuffling. With several peasant families,
    /// the answer can therefore differ between calls.
    /// </summary>
    private bool HasBossAroundTargetForRuler(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Can only be from ruling orgs
        if (!organizaiton.IsRulingOrganization())
        {
            return false;
        }

        //We want to boss our servants around, look for a servant to boss around
        foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> workGroups in organizaiton.worldOrganization.GetWorkGroups())
        {
            if (!(NPCManager.instance.GetWorkGroupCategory(workGroups.Key) == WorkGroupCategory.Servant))
            {
                continue;
            }

            foreach (WorkGroup wg in workGroups.Value)
            {
                foreach (ActiveNPC member in wg.GetActiveMembers())
                {
                    // Skips the boss itself if it appears among the members.
                    if (member == bossNPC)
                    {
                        continue;
                    }
                    if (CanBeBossedAround(member, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                    {
                        return true;
                    }
                }
            }
        }

        //If ALL servants are unavailable, Look for a peasant
        List<ActiveOrganization> peasantOrgs = NPCManager.instance.activeOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Peasant);
        // Shuffled so that the single organization read below is a random one.
        peasantOrgs.RandomizeList();
        if (peasantOrgs.Count > 0)
        {
            List<ActiveNPC> peasants = peasantOrgs[0].GetActiveMembers();
            foreach (ActiveNPC peasant in peasants)
            {
                if (peasant == bossNPC)
                {
                    continue;
                }
                if (CanBeBossedAround(peasant, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                {
                    return true;
                }
            }
        }
        

        return false;
    }
    /// <summary>
    /// Every work group of the clergy organization except Ministry counts, with no category filter.
    /// Novices and all other groups are candidates.
    /// </summary>
    private bool HasBossAroundTargetForClergy(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        if (!organizaiton.IsClergyOrganization())
        {
            return false;
        }

        foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> workGroups in organizaiton.worldOrganization.GetWorkGroups())
        {
            if (workGroups.Key == WorkGroupName.Ministry)
            {
                continue;
            }

            foreach(WorkGroup wg in workGroups.Value)
            {
                foreach (ActiveNPC member in wg.GetActiveMembers())
                {
                    if (member == bossNPC)
                    {
                        continue;
                    }
                    if (CanBeBossedAround(member, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Looks only at the boss's own assigned work group, and only when the boss's organization is a
    /// ruling one.
    /// </summary>
    private bool HasBossAroundTargetForGeneral(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Only rulers armies can have units to boss around
        if (!organizaiton.IsRulingOrganization())
        {
            return false;
        }

        //Its our own army, look for troops
        List<ActiveNPC> troops = bossNPC.GetAssignedWorkGroup().GetActiveMembers();
        foreach(ActiveNPC npc in troops)
        {
            if (npc == bossNPC)
            {
                continue;
            }
            if (CanBeBossedAround(npc, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Ignores the organization entirely. Every prisoner from CriminalityManager is a candidate,
    /// still subject to the cooldown, debuff and distance checks.
    /// </summary>
    private bool HasBossAroundTargetForMasterOfLaw(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Can always find a prisoner to boss around
        foreach (ActiveNPC prisoner in CriminalityManager.instance.GetPrisoners())
        {
            if (prisoner == bossNPC)
            {
                continue;
            }
            if (CanBeBossedAround(prisoner, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
            {
                return true;
            }
        }


        return false;
    }

    /// <summary>
    /// Scans the military-category work groups of the boss's own organization, with no
    /// ruling-organization check and no exclusion of important persons. This pool differs from
    /// TryGetBossAroundTargetForMarshal's, which also draws on all active generals.
    /// </summary>
    private bool HasBossAroundTargetForMarshal(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> workGroups in organizaiton.worldOrganization.GetWorkGroups())
        {
            if (!(NPCManager.instance.GetWorkGroupCategory(workGroups.Key) == WorkGroupCategory.Military))
            {
                continue;
            }

            foreach (WorkGroup wg in workGroups.Value)
            {
                foreach (ActiveNPC member in wg.GetActiveMembers())
                {
                    if (member == bossNPC)
                    {
                        continue;
                    }
                    if (CanBeBossedAround(member, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks feasibility for the planner without committing to a target. A stored target that
    /// still passes IsValidBossAroundTarget yields an edge straight away, skipping the cooldown,
    /// debuff and distance checks. An invalid stored target is cleared, and the role-specific Has
    /// method decides instead. Either way the edge carries no target and no cost, only state
    /// effects and weight.
    /// </summary>
    protected override GOAPEdge TryCalculateContext(GOAPNode node)
    {
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        bool isRuler = activeNPC.baseNPC.IsRuler();
        ImportantPersonType npcType = activeNPC.baseNPC.GetImportantPersonType();
        ActiveOrganization organizaiton = activeNPC.GetActiveOrganization();

        ActiveNPC currentBossAroundTargetNPC = activeNPC.GetBossAroundTargetNPC();
        if (currentBossAroundTargetNPC != null)
        {
            if (IsValidBossAroundTarget(activeNPC, currentBossAroundTargetNPC, npcType, isRuler))
            {
                return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
            }
            else
            {
                activeNPC.SetBossAroundTargetNPC(null);
            }
        }

        uint worldTime = GameManager.instance.GetWorldTime();
        Vector3Int bossPos = activeNPC.GetPosInGrid();
        uint bossAroundCooldown = NPCManager.instance.relationshipData.bossingAroundTargetCooldownHours;
        int bossingAroundMaxDistance = NPCManager.instance.relationshipData.bossingAroundContextWalkToMaxDistance;
        // Squared once here so CanBeBossedAround can compare against sqrMagnitude directly; a
        // configured 8 becomes 64.
        bossingAroundMaxDistance = bossingAroundMaxDistance * bossingAroundMaxDistance;

        bool hasAvailableTargets = false;
        //Handle Undifined Character Type, those are rulers sometimes
        if (npcType == ImportantPersonType.Undefined && isRuler)
        {
            // Undefined is not a case in the switch below, so this result is the one returned.
            hasAvailableTargets = HasBossAroundTargetForRuler(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
        }

        // Any role not listed here, apart from the Undefined ruler handled above, leaves
        // hasAvailableTargets false, and the method returns null.
        switch (npcType)
        {
            case ImportantPersonType.Ruler:
            case ImportantPersonType.RulerPartner:
                hasAvailableTargets = HasBossAroundTargetForRuler(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.Bishop:
            case ImportantPersonType.Minister:
                hasAvailableTargets = HasBossAroundTargetForClergy(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.General:
                hasAvailableTargets = HasBossAroundTargetForGeneral(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.MasterOfLaw:
                hasAvailableTargets = HasBossAroundTargetForMasterOfLaw(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.Marshal:
                hasAvailableTargets = HasBossAroundTargetForMarshal(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
        }

        if (hasAvailableTargets)
        {
            return new GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
        }

        return null;
    }

    /// <summary>
    /// Checks only role fit and settlement ownership, with no cooldown, debuff or distance check. A
    /// stored target therefore stays usable in TryCalculateContext even after moving away. The role
    /// rules only loosely mirror the search pools. Clergy are matched by IsClergy outside Ministry
    /// rather than by organization, and marshals accept anyone for whom IsMilitaryOfDemesne holds.
    /// </summary>
    private bool IsValidBossAroundTarget(ActiveNPC bossNPC, ActiveNPC bossAroundTarget, ImportantPersonType importantPersonType, bool npcIsRuler)
    {

        // A target with no organization, or one not owned by the settlement, is never valid,
        // whatever the boss's role.
        if(bossAroundTarget.GetActiveOrganization() == null || bossAroundTarget.GetActiveOrganization().GetOrganizationOwner() != OrganizationOwner.Settlement)
        {
            return false;
        }

        //Undefined non important npc rulers boss around their servants
        if (importantPersonType == ImportantPersonType.Undefined && npcIsRuler)
        {
            return bossAroundTarget.baseNPC.IsServant() && bossAroundTarget.GetActiveOrganization().IsRulingOrganization();
        }

        switch (importantPersonType)
        {
            case ImportantPersonType.Ruler:
            case ImportantPersonType.RulerPartner:
                return bossAroundTarget.baseNPC.IsServant() && bossAroundTarget.GetActiveOrganization().IsRulingOrganization();
            case ImportantPersonType.Bishop:
            case ImportantPersonType.Minister:
                return bossAroundTarget.baseNPC.IsClergy() && bossAroundTarget.GetAssignedWorkGroupName() != WorkGroupName.Ministry;
            case ImportantPersonType.General:
                // The troops are re-read from the boss's current work group, so a reassignment of
                // either NPC makes the stored target invalid.
                List<ActiveNPC> troops = bossNPC.GetAssignedWorkGroup().GetActiveMembers();
                return troops.Contains(bossAroundTarget);
            case ImportantPersonType.MasterOfLaw:
                return CriminalityManager.instance.GetPrisoners().Contains(bossAroundTarget);
            case ImportantPersonType.Marshal:
                return bossAroundTarget.worldNPC.IsMilitaryOfDemesne();
            default:
                return false;
        }
    }


    /// <summary>
    /// Gathers every servant-category work group of the organization into one list and shuffles it.
    /// It then shuffles a copy of each group's members and returns the first eligible one, or null
    /// if none qualifies.
    /// </summary>
    private ActiveNPC TryGetBossAroundTargetForRulerServant(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //We want to boss our servants around, look for a servant to boss around
        List<WorkGroup> servantWorkgroups = new List<WorkGroup>();
        foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> workGroups in organizaiton.worldOrganization.GetWorkGroups())
        {
            if (!(NPCManager.instance.GetWorkGroupCategory(workGroups.Key) == WorkGroupCategory.Servant))
            {
                continue;
            }

            servantWorkgroups.AddRange(workGroups.Value);
        }

        servantWorkgroups.RandomizeList();
        foreach (WorkGroup wg in servantWorkgroups)
        {
            // Copied before shuffling so the work group's own member list is not reordered.
            List<ActiveNPC> members = new List<ActiveNPC>(wg.GetActiveMembers());
            members.RandomizeList();
            foreach (ActiveNPC member in members)
            {
                if (member == bossNPC)
                {
                    continue;
                }
                if (CanBeBossedAround(member, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                {
                    return member;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike HasBossAroundTargetForRuler, this walks every peasant family business in shuffled
    /// order, not only the first.
    /// </summary>
    private ActiveNPC TryGetBossAroundTargetForRulerPeasant(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //If ALL servants are unavailable, Look for a peasant
        List<ActiveOrganization> peasantOrgs = NPCManager.instance.activeOrganizationDB.GetFamilyBusinessOfSocialClass(SocialClassType.Peasant);
        peasantOrgs.RandomizeList();
        if (peasantOrgs.Count > 0)
        {
            foreach (ActiveOrganization peasantOrg in peasantOrgs)
            {
                List< ActiveNPC> peasants = new List<ActiveNPC>(peasantOrg.GetActiveMembers());
                peasants.RandomizeList();
                foreach (ActiveNPC peasant in peasants)
                {
                    if (peasant == bossNPC)
                    {
                        continue;
                    }
                    if (CanBeBossedAround(peasant, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                    {
                        return peasant;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null for a non-ruling organization before any roll is made.
    /// </summary>
    private ActiveNPC TryGetBossAroundTargetForRuler(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Can only be from ruling orgs
        if (!organizaiton.IsRulingOrganization())
        {
            return null;
        }

        ActiveNPC result = null;

        // Random.Range with int arguments returns 0, 1 or 2. Two times in three, servants are
        // tried first with peasants as fallback; one time in three, the order is reversed.
        float servantVSpeasantRoll = UnityEngine.Random.Range(0, 3);
        if (servantVSpeasantRoll > 0)
        {
            result = TryGetBossAroundTargetForRulerServant(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            if (result == null)
            {
                result = TryGetBossAroundTargetForRulerPeasant(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            }
        }
        else
        {
            result = TryGetBossAroundTargetForRulerPeasant(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            if (result == null)
            {
                result = TryGetBossAroundTargetForRulerServant(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            }
        }
        
        return result;
    }

    /// <summary>
    /// Used by the clergy search. It shuffles the given list in place, then a copy of each group's
    /// members, and returns the first eligible member other than the boss.
    /// </summary>
    private ActiveNPC TryGetBossAroundTargetFromWorkGroupList(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr, List<WorkGroup> workGroups)
    {
        workGroups.RandomizeList();
        foreach (WorkGroup wg in workGroups)
        {
            List<ActiveNPC> members = new List<ActiveNPC>(wg.GetActiveMembers());
            members.RandomizeList();
            foreach (ActiveNPC member in members)
            {
                if (member == bossNPC)
                {
                    continue;
                }
                if (CanBeBossedAround(member, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                {
                    return member;
                }
            }
        }

        return null;
    }

    private ActiveNPC TryGetBossAroundTargetForClergy(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        if (!organizaiton.IsClergyOrganization())
        {
            return null;
        }

        // True on a roll of 1 or 2, two times in three. In that case the novitiate groups are
        // searched first, with the remaining groups as fallback; on a roll of 0 the order is
        // reversed.
        bool findNonNovices = UnityEngine.Random.Range(0, 3) > 0;
        List<WorkGroup> generalWorkGroups = new List<WorkGroup>();
        List<WorkGroup> noviceWorkGroups = new List<WorkGroup>();
        // Ministry groups are never candidates. The remaining groups split into novitiate and
        // everything else.
        foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> workGroups in organizaiton.worldOrganization.GetWorkGroups())
        {
            if (workGroups.Key == WorkGroupName.Ministry)
            {
                continue;
            }

            if (workGroups.Key == WorkGroupName.Novitiate)
            {
                noviceWorkGroups.AddRange(workGroups.Value);

            }
            else
            {
                generalWorkGroups.AddRange(workGroups.Value);

            }
        }

        ActiveNPC target =  null;
        if(findNonNovices)
        {
            target = TryGetBossAroundTargetFromWorkGroupList(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr, noviceWorkGroups);
            if (target == null)
            {
                target = TryGetBossAroundTargetFromWorkGroupList(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr, generalWorkGroups);
            }
        }
        else
        {
            target = TryGetBossAroundTargetFromWorkGroupList(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr, generalWorkGroups);
            if (target == null)
            {
                target = TryGetBossAroundTargetFromWorkGroupList(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr, noviceWorkGroups);
            }
        }

        return target;
    }

    /// <summary>
    /// Uses the same pool as HasBossAroundTargetForGeneral, but shuffled, so the first eligible
    /// trooper found is random.
    /// </summary>
    private ActiveNPC TryGetBossAroundTargetForGeneral(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Only rulers armies can have units to boss around
        if (!organizaiton.IsRulingOrganization())
        {
            return null;
        }

        //Its our own army, look for troops
        List<ActiveNPC> troops = bossNPC.GetAssignedWorkGroup().GetActiveMembers();
        troops.RandomizeList();
        foreach (ActiveNPC npc in troops)
        {
            if (npc == bossNPC)
            {
                continue;
            }
            if (CanBeBossedAround(npc, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
            {
                return npc;
            }
        }

        return null;
    }

    private ActiveNPC TryGetBossAroundTargetForMasterOfLaw(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Can always find a prisoner to boss around
        List<ActiveNPC> prisoners = new List<ActiveNPC>(CriminalityManager.instance.GetPrisoners());
        prisoners.RandomizeList();
        foreach (ActiveNPC prisoner in prisoners)
        {
            if (prisoner == bossNPC)
            {
                continue;
            }
            if (CanBeBossedAround(prisoner, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
            {
                return prisoner;
            }
        }
        return null;
    }

    //Marshals have 2 categories of people they can boss around, generals and soldiers(non imporant persons)
    private ActiveNPC TryGetBossAroundTargetForMarshalNonGenerals(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Find non important military units to boss around
        List<WorkGroup> troops = new List<WorkGroup>();
        // Every military-category work group of the organization goes into one list, which is
        // shuffled as a whole.
        foreach (KeyValuePair<WorkGroupName, List<WorkGroup>> workGroups in organizaiton.worldOrganization.GetWorkGroups())
        {
            if (!(NPCManager.instance.GetWorkGroupCategory(workGroups.Key) == WorkGroupCategory.Military))
            {
                continue;
            }

            troops.AddRange(workGroups.Value);
        }

        troops.RandomizeList();
        foreach (WorkGroup wg in troops)
        {
            List<ActiveNPC> members = new List<ActiveNPC>(wg.GetActiveMembers());
            members.RandomizeList();
            foreach (ActiveNPC member in members)
            {
                if (member == bossNPC)
                {
                    continue;
                }
                // Important persons, generals included, are left to
                // TryGetBossAroundTargetForMarshalGenerals, so this pass returns only ordinary
                // military members.
                if (member.baseNPC.IsImportantPerson())
                {
                    continue;
                }
                if (CanBeBossedAround(member, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
                {
                    return member;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Draws from all active generals through ImportantPersonManager, regardless of organization,
    /// with the usual cooldown, debuff and distance checks.
    /// </summary>
    private ActiveNPC TryGetBossAroundTargetForMarshalGenerals(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        //Find important military units(generals) to boss around
        List<ActiveNPC> generals = new List<ActiveNPC>(ImportantPersonManager.instance.GetActiveImportantPersons(ImportantPersonType.General));
        generals.RandomizeList();
        foreach (ActiveNPC general in generals)
        {
            if (general == bossNPC)
            {
                continue;
            }
            if (CanBeBossedAround(general, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr))
            {
                return general;
            }
        }
        return null;
    }

    private ActiveNPC TryGetBossAroundTargetForMarshal(ActiveOrganization organizaiton, ActiveNPC bossNPC, uint worldTime, Vector3Int bossPos, uint bossAroundCooldown, int maxDistanceSqr)
    {
        ActiveNPC result = null;

        // Same two-in-three weighting as the ruler search. Rolls of 1 or 2 try generals first and
        // a roll of 0 tries ordinary troops first, each falling back to the other.
        float genvsnonGenRoll = UnityEngine.Random.Range(0, 3);
        if (genvsnonGenRoll > 0)
        {
            result = TryGetBossAroundTargetForMarshalGenerals(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            if (result == null)
            {
                result = TryGetBossAroundTargetForMarshalNonGenerals(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            }
        }
        else
        {
            result = TryGetBossAroundTargetForMarshalNonGenerals(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            if (result == null)
            {
                result = TryGetBossAroundTargetForMarshalGenerals(organizaiton, bossNPC, worldTime, bossPos, bossAroundCooldown, maxDistanceSqr);
            }

        }

        return result;
    }

    /// <summary>
    /// Makes the real target choice. Each role handled below replaces the stored target with a
    /// fresh search result. Any other role fails the default case of IsValidBossAroundTarget and is
    /// cleared. The returned target is therefore always the result of a new search.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        //Find potentail boss around target
        ActiveNPC activeNPC = AIAgent.AIAgentType as ActiveNPC;
        bool isRuler = activeNPC.baseNPC.IsRuler();

        ActiveNPC currentBossAroundTargetNPC = activeNPC.GetBossAroundTargetNPC();
        ImportantPersonType npcType = activeNPC.baseNPC.GetImportantPersonType();
        ActiveOrganization organizaiton = activeNPC.GetActiveOrganization();

        uint worldTime = GameManager.instance.GetWorldTime();
        Vector3Int bossPos = activeNPC.GetPosInGrid();
        uint bossAroundCooldown = NPCManager.instance.relationshipData.bossingAroundTargetCooldownHours;
        int bossingAroundMaxDistance = NPCManager.instance.relationshipData.bossingAroundContextWalkToMaxDistance;
        // Squared for the same sqrMagnitude comparison as in TryCalculateContext.
        bossingAroundMaxDistance = bossingAroundMaxDistance * bossingAroundMaxDistance;

        if (currentBossAroundTargetNPC != null && !IsValidBossAroundTarget(activeNPC, currentBossAroundTargetNPC, npcType, isRuler))
        {
            activeNPC.SetBossAroundTargetNPC(null);
            currentBossAroundTargetNPC = null;
        }

        //Handle Undifined Character Type, those are rulers sometimes
        if (npcType == ImportantPersonType.Undefined && isRuler)
        {
            currentBossAroundTargetNPC = TryGetBossAroundTargetForRuler(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
        }

        //Roll and attempt to find bossing target based on npc type
        switch (npcType)
        {
            case ImportantPersonType.Ruler:
            case ImportantPersonType.RulerPartner:
                currentBossAroundTargetNPC = TryGetBossAroundTargetForRuler(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.Bishop:
            case ImportantPersonType.Minister:
                currentBossAroundTargetNPC = TryGetBossAroundTargetForClergy(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.General:
                currentBossAroundTargetNPC = TryGetBossAroundTargetForGeneral(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.MasterOfLaw:
                currentBossAroundTargetNPC = TryGetBossAroundTargetForMasterOfLaw(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
            case ImportantPersonType.Marshal:
                currentBossAroundTargetNPC = TryGetBossAroundTargetForMarshal(organizaiton, activeNPC, worldTime, bossPos, bossAroundCooldown, bossingAroundMaxDistance);
                break;
        }

        //We have a target
        if (currentBossAroundTargetNPC != null)
        {
            // Stored on the NPC so ExecuteActivitySteps and OnNoAccessPointPathFound can read it
            // back.
            activeNPC.SetBossAroundTargetNPC(currentBossAroundTargetNPC);
            // Walk-to locations are computed from both the boss's and the target's cells, then
            // shuffled so the chosen spot varies.
            List<IAITargetable> validTargets = TargetableUtils.GetValidLocationTargetsAroundAreaBossAround(AIAgent.GetPosInGrid(), currentBossAroundTargetNPC.GetPosInGrid());
            validTargets.RandomizeList();
            return validTargets;
        }

        // Returns an empty list, not null, when no target is found.
        return new List<IAITargetable> ();
    }

    /// <summary>
    /// Returns baseProbability times a weighted sum of three terms. These are the personal
    /// relationship, intelligence as a fraction of maxStatPoints, and the organization relationship
    /// standard, which is 1 when both NPCs share an organization. Example: base 0.5, impacts 0.4,
    /// 0.3 and 0.3, relationship 0.5, INT 6 of 20, same organization gives 0.5 × (0.2 + 0.09 + 0.3)
    /// = 0.295. The result is not clamped here.
    /// </summary>
    private float CalculatePositiveOutcomeChance(ActiveNPC bossNPC, ActiveNPC targetNPC)
    {
        float personalRelationshipValue = bossNPC.worldNPC.GetPersonalRelationshipValue(targetNPC.worldNPC);
        float intelligence = (float)bossNPC.baseNPC.INT / GameManager.instance.gameSettings.maxStatPoints;

        ActiveOrganization nppcOrg = bossNPC.GetActiveOrganization();
        ActiveOrganization targetOrg = targetNPC.GetActiveOrganization();
        float organizationRelationshipStandard = (nppcOrg != targetOrg) ? nppcOrg.worldOrganization.GetFamilyRelationshipStandard(targetOrg.worldOrganization) : 1;

        float baseProbability = NPCManager.instance.relationshipData.bossingAroundBaseProbability;
        float personalRelationshipProbabilityImpact = NPCManager.instance.relationshipData.bossingAroundPersonalRelationshipProbabilityImpact;
        float intelligenceRelationshipProbabilityImpact = NPCManager.instance.relationshipData.bossingAroundIntelligenceProbabilityImpact;
        float organizationRelationshipProbabilityImpact = NPCManager.instance.relationshipData.bossingAroundOrganizationRelationshipProbabilityImpact;

        return baseProbability * (personalRelationshipProbabilityImpact * personalRelationshipValue + intelligenceRelationshipProbabilityImpact * intelligence + organizationRelationshipProbabilityImpact * organizationRelationshipStandard);
    }

    /// <summary>
    /// Fails at once if no target is stored. Each frame it advances the NPC's boss-around timer by
    /// the game-time delta and re-reads the stored target. It fails if the target is gone or
    /// farther than the stay-within distance from the boss's starting cell. When
    /// IsFinishedBossingAround reports done, it marks both NPCs and rolls the outcome.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        ActiveNPC bossAroundTarget = npc.GetBossAroundTargetNPC();
        if(bossAroundTarget == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        Vector3Int selfPosition = AIAgent.GetPosInGrid();
        int bossingAroundMaxDistance = NPCManager.instance.relationshipData.bossingAroundExecutionStayWithinMaxDistance;
        // This is a separate squared limit from the walk-to distance used in the target search.
        // The comparison is made against the cell captured before the loop.
        bossingAroundMaxDistance = bossingAroundMaxDistance * bossingAroundMaxDistance;

        npc.RotateToPositionIdle(selfPosition, new List<Vector3Int> { bossAroundTarget.GetPosInGrid() });
        float visualTimer = 0;

        while (!executionInterrupted)
        {
            // Yielding first means the timer starts advancing only on the next frame.
            yield return 0;
            float gameTimeSecondsDelta = GameManager.instance.GetGameTimeSecondsDelta();
            npc.IncreaseBossAroundTimer(gameTimeSecondsDelta);
            // Re-read every frame, so a target cleared through SetBossAroundTargetNPC ends the
            // activity as a failure.
            bossAroundTarget = npc.GetBossAroundTargetNPC();

            if (bossAroundTarget == null || (bossAroundTarget.GetPosInGrid() - selfPosition).sqrMagnitude > bossingAroundMaxDistance)
            {
                executedSuccessfuly = false;
                break;
            }

            if(npc.IsFinishedBossingAround())
            {
                executedSuccessfuly = true;
                npc.MarkPerformedBossingAround();
                bossAroundTarget.MarkWasBossedAroundWith();

                // Success gives Motivated and failure gives Resentful; these are the debuffs
                // CanBeBossedAround checks for.
                if(MathUtils.RollChance(CalculatePositiveOutcomeChance(npc, bossAroundTarget)))
                {
                    bossAroundTarget.worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Motivated));
                }
                else
                {
                    bossAroundTarget.worldNPC.debuffModule.AddDebuff(DebuffManager.instance.CreateDebuff(AgentDebuffType.Resentful));
                }

                break;
            }

            visualTimer += gameTimeSecondsDelta;
            // Every 300 game-time seconds the boss turns toward the target's current cell again,
            // so it keeps facing a target that moves within range.
            if(visualTimer > 300)
            {
                visualTimer = 0;
                npc.RotateToPositionIdle(selfPosition, new List<Vector3Int> { bossAroundTarget.GetPosInGrid() });
            }
        }

        // Covers interruption, which ends the loop without going through either break path.
        if (executionInterrupted)
        {
            executedSuccessfuly = false;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // The activity consumes nothing, so null is returned instead of a cost list.
        return null;
    }

    /// <summary>
    /// When no path to an access point exists, the stored target is still recorded through
    /// MarkWasBossedAroundWith before the base handling runs.
    /// </summary>
    public override void OnNoAccessPointPathFound(IAITargetable target)
    {
        ActiveNPC bossNPC = AIAgent.AIAgentType as ActiveNPC;
        ActiveNPC bossAroundTarget = bossNPC.GetBossAroundTargetNPC();
        if (bossAroundTarget != null)
        {
            bossAroundTarget.MarkWasBossedAroundWith();
        }
        base.OnNoAccessPointPathFound(target);
    }
}
