/*
 * Runs a cooperative initiation that makes an NPC an Initiated member of its work group. The NPC
 * must not already be a non-novice work-group member and must have the Reading, Writing and
 * Consecration skills. The partner is the first found among the minister, then the clergy family's
 * bishop, then the head of the ruling organization. That partner must accept through
 * TestCooperativePriority, and both the planner and the partner search use this same chain. The
 * tile for the meeting is near the partner's target if the partner already has one for this
 * activity, otherwise a random free tile in a church zone, otherwise the agent's own tile.
 * Execution waits for the partner, turns to face them, works for the computed time, then changes
 * the NPC's hierarchy and redistributes its organization's work groups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPerformClergyInitiation : AICooperativeActivity
{
    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption { get => AIActivity.ResourceConsumeOption.Start; }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get => ResourceFlowTargetType.Agent; }

    /// <summary>
    /// Unlike the other activities here, the execution time and edge weight come from the caller.
    /// </summary>
    public ACPerformClergyInitiation(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, float baseExecutionTime, int weight) : base(agent, sfxData, bonusEquipment, "")
    {
        AddStateEffect("NPC_performedClergyInitiation", true);
        this.baseExecutionTime = baseExecutionTime;
        this.weight = weight;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // Every targetable is rejected by this check.
        return false;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;

        WorldNPC representedNPC = representedActiveNPC.worldNPC;
        // An NPC that is already a non-novice work-group member, or that lacks any one of the
        // three skills, cannot be the initiator.
        if (representedNPC.baseNPC.IsNonNoviceWorkGroupMember() || !representedNPC.HasSkill(Skills.SkillName.Reading) || !representedNPC.HasSkill(Skills.SkillName.Writing) || !representedNPC.HasSkill(Skills.SkillName.Consecration))
            return null;

        ActiveOrganization clergyFamily = ClergyManager.instance.GetActiveClergyFamily();
        // This is the fallback chain for the partner. For example, with no active minister and no
        // active bishop, the head of the ruling organization is asked.
        ActiveNPC priorPerson = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister);
        if (priorPerson == null)
            priorPerson = clergyFamily.GetActiveBishop();
        if (priorPerson == null)
            priorPerson = PlayerManager.instance.GetActiveRulingOrganization().GetActiveHeadOfOrganization();
        if (priorPerson == null)
            return null;
        // The edge targets the initiating agent itself, with the first person found in the chain
        // as its cooperative partner.
        if (priorPerson.AIAgent.TestCooperativePriority(node.GetGoal(), this, out float priority, AIAgent))
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, cooperativePartner: priorPerson.AIAgent);

        return null;
    }

    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        // The cooperator side checks nothing, so any agent asked to cooperate gets an edge that
        // targets itself.
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        finalAgent = null;
        finalPriority = 0f;

        ActiveOrganization clergyFamily = ClergyManager.instance.GetActiveClergyFamily();
        // This repeats the fallback chain from CalculateContextAsInitiator, so the two must stay
        // in the same order or planning and execution could pick different partners.
        ActiveNPC priorPerson = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Minister); 
        if (priorPerson == null)
            priorPerson = clergyFamily.GetActiveBishop();
        if (priorPerson == null)
            priorPerson = PlayerManager.instance.GetActiveRulingOrganization().GetActiveHeadOfOrganization();
        if (priorPerson == null)
            return;

        if (priorPerson.AIAgent.TestCooperativePriority(AIAgent.currentGoal, this, out float priority, AIAgent))
        {
            finalAgent = priorPerson.AIAgent;
            finalPriority = priority;
        }
    }

    bool IsValidPosition(Vector3Int pos)
    {
        // A tile is valid when it lies inside the map, has nonzero NPC friction, holds no
        // structure or wall, and has a location that is not reserved. The bounds test comes first
        // because the later tests index mapData.
        return WorldManager.IsWithinMapBoundaries(pos) && WorldManager.instance.mapData[pos.x, pos.y].GetNPCFriction() != 0f && WorldManager.instance.mapData[pos.x, pos.y].structure == null && WorldManager.instance.mapData[pos.x, pos.y].wall == null && !WorldManager.instance.mapData[pos.x, pos.y].locationTargetable.IsReserved();
    }

    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int pos;
        // When the partner already has a target for this activity, the agent gets the locations
        // that GetLocationTargetablesAsEmpltyPlus returns around that target, sorted nearest
        // first.
        if (PartnerHasTargetOfSameActivity())
        {
            pos = AIAgent.reservedByPartner.GetCurrentActivityTarget().GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(pos), AIAgent.GetPosInGrid(), 0f);
        }

        foreach (Zone zone in ClergyManager.instance.GetChurchZones())
        {
            List<Vector3Int> zoneTiles = zone.GetZoneTiles();
            // Each zone gets at most 30 random draws, or one draw per tile in smaller zones. For
            // example, a 5-tile zone gets 5 draws, which may repeat tiles, and an empty zone gets
            // none, so Random.Range(0, 0) is never reached.
            int iterations = Mathf.Min(30, zoneTiles.Count);
            for (int i = 0; i < iterations; i++)
            {
                // The integer form of Random.Range excludes its upper bound, so the index stays
                // inside zoneTiles.
                Vector3Int chosenPos = zoneTiles[Random.Range(0, zoneTiles.Count)];
                if (IsValidPosition(chosenPos))
                {
                    List<IAITargetable> targets = new List<IAITargetable>();
                    targets.Add(WorldManager.instance.mapData[chosenPos.x, chosenPos.y].locationTargetable);
                    return targets;
                }
            }
        }

        // If no church zone gives a valid tile, the agent stays on the tile it is standing on.
        pos = AIAgent.GetPosInGrid();
        List<IAITargetable> ts = new List<IAITargetable>();
        ts.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        return ts;
    }
    protected override IEnumerator ExecuteActivitySteps()
    {
        // targetTime is set before the wait and set again after it.
        targetTime = CalculateTargetTime(baseExecutionTime);

        yield return WaitForPartner();
        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC representedActiveNPC = AIAgent.AIAgentType as ActiveNPC;

        // The NPC turns to face the tile where its partner is standing.
        representedActiveNPC.RotateToPositionIdle(representedActiveNPC.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });

        targetTime = CalculateTargetTime(baseExecutionTime);
        
        yield return ExecuteForTimeWithPartner();
        if (!executionInterrupted)
            executedSuccessfuly = true;

        if (executedSuccessfuly)
        {
            if (AIAgent.CAPlanStep.cooperativePartner != null)
            {
                // Eligibility is checked again after the wait, so an NPC that became a non-novice
                // member meanwhile is left unchanged. Work groups are redistributed after the
                // hierarchy change so that the change takes effect.
                if (!representedActiveNPC.baseNPC.IsNonNoviceWorkGroupMember())
                {
                    representedActiveNPC.baseNPC.SetWorkGroupHierarchyType(WorkGroupHierarchyType.Initiated);
                    representedActiveNPC.GetWorldOrganization().RedistributeMembersIntoWorkGroups();
                    Achievements.AchievementConnectionManager.instance.ChangeIntStat(Achievements.StatAPIName.MonksInitiated, 1);
                }
            }
            ResetTimePassed();
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // This activity has no execution cost.
        return null;
    }
}
