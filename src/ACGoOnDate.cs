/*
 * Plans and runs a cooperative date between two NPCs. CalculateContextAsInitiator first draws a
 * random free tile from eligible zones as the meeting spot. It then looks for a partner through
 * TestPartnerForDate, which also asks the candidate's agent whether it will cooperate.
 * FindPartnerAsInitiator repeats the same partner search without drawing a tile. An NPC with a
 * romance only considers that romance partner, while one without ranks relationships with mutual
 * interests. At execution GetValidTargetsInCooperation gives each participant its spot from the
 * partner's target or plan, and ExecuteActivitySteps waits for the partner, runs the timed date
 * and records interaction and date stamps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACGoOnDate : AICooperativeActivity
{
    public override PathfindingPattern PathfindingPattern => PathfindingPattern.PassAllDoorsNPC;

    public ACGoOnDate(AIAgent agent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(agent, sfxData, bonusEquipment, "")
    {
        // Marks the plan state NPC_goOnDate as an effect; weight is passed into every edge built
        // below, and baseExecutionTime is the base that ExecuteActivitySteps feeds to
        // CalculateTargetTime.
        AddStateEffect("NPC_goOnDate", true, true);
        weight = 4;
        requiresProfession = false;
        baseExecutionTime = 3600;
    }

    /// <summary>
    /// Rejects every targetable; the date spot comes from the tile draw in
    /// CalculateContextAsInitiator instead.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    /// <summary>
    /// Decides whether npc can ask datePartner out and, if so, returns the partner's cooperative
    /// priority. It fails when the partner is in a romance with someone else, has no organization
    /// or belongs to clergy, or when npc holds no relationship entry for them. priority stays 0 on
    /// every false result.
    /// </summary>
    private bool TestPartnerForDate(ActiveNPC npc, ActiveNPC datePartner, uint worldTime, out float priority, AIGoal goal)
    {
        priority = 0;
        if (datePartner.GetRomance() != null && datePartner.GetRomance().activeNPC != npc)
        {
            return false;
        }
        if ((datePartner.GetActiveOrganization() == null || datePartner.GetActiveOrganization().IsClergyOrganization()))
        {
            return false;
        }

        // reciprocity check
        Dictionary<BaseNPC, PersonalRelationship> relationships = npc.PersonalRelationships.GetDictionary();
        if (!relationships.ContainsKey(datePartner.baseNPC))
        {
            return false;
        }
        PersonalRelationship personalRelationship = relationships[datePartner.baseNPC];
        // The date cooldown is configured in minutes and multiplied by WorldTime.ticksPerMinute
        // before it is compared against worldTime.
        if (personalRelationship.CanPerformDate(worldTime, NPCManager.instance.relationshipData.directRelationshipDateCooldownMinutes * WorldTime.ticksPerMinute))
        {
            float partnerPriority;
            // The partner's own agent evaluates whether it would join this activity for the same
            // goal, with this agent as initiator.
            if (datePartner.AIAgent.TestCooperativePriority(goal, this, out partnerPriority, AIAgent))
            {
                priority = partnerPriority;
                return true;
            }
            else
            {
                // A refusal is still recorded on the relationship as an interaction at worldTime,
                // the same stamp ExecuteActivitySteps sets for a real date.
                personalRelationship.SetPerformedInteraction(worldTime);
            }
        }

        priority = 0;
        return false;
    }

    /// <summary>
    /// Builds the initiator's planner edge by drawing a random free tile as the shared date
    /// location, then taking the first partner that accepts. It returns null when the NPC cannot
    /// date, when no eligible zone or free tile is found, or when no partner accepts.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsInitiator(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        ActiveOrganization organization = npc.GetActiveOrganization();

        List<Zone> eligibleLocations = new List<Zone>();
        HashSet<Zone> primaryZones = new HashSet<Zone>();
        // Clergy and NPCs with no organization never initiate dates.
        if (organization == null || organization.IsClergyOrganization())
        {
            return null;
        }

        // Owned zones count only for non-ruling organizations; ruling ones rely on public
        // structure zones alone.
        if (!organization.IsRulingOrganization())
        {
            primaryZones.UnionWith(organization.GetOwnedZones(true));
        }

        primaryZones.UnionWith(WorldManager.instance.zonesWithPublicStructures);
        // Inns, churches and chapels are removed even if the organization owns them, because the
        // removals run after the unions.
        primaryZones.ExceptWith(VisitorManager.instance.GetInnZones());
        primaryZones.ExceptWith(ClergyManager.instance.GetChurchZones());
        primaryZones.ExceptWith(ClergyManager.instance.GetChapelZones());

        foreach (Zone zone in primaryZones)
        {
            // Marketplaces, caravan marketplaces and warehouses are skipped by their behaviour
            // type.
            if (zone.GetZoneBehaviour() is ZoneBehaviors.MarketplaceBehavior ||
                zone.GetZoneBehaviour() is ZoneBehaviors.CaravanMarketplaceBehavior ||
                zone.GetZoneBehaviour() is ZoneBehaviors.WarehouseBehavior)
            {
                continue;
            }
            eligibleLocations.Add(zone);
        }

        if (eligibleLocations.Count == 0)
        {
            return null;
        }

        // compute total num of tiles
        int total = 0;
        foreach (Zone zone in eligibleLocations)
        {
            total += zone.GetZoneTilesCount();
        }

        IAITargetable randomTargetable = null;
        // Makes up to five draws. Each draw picks one index across the tiles of all eligible
        // zones, so every tile is equally likely whatever the zone size. If total is 0,
        // Random.Range(0, 0) yields 0, no zone ever matches and all five draws fail.
        for (int outCount = 5; outCount > 0; outCount--)
        {
            int indexToFind = UnityEngine.Random.Range(0, total);
            int current = 0;
            foreach (Zone zone in eligibleLocations)
            {
                current += zone.GetZoneTilesCount();
                // The first zone whose running tile total passes the index holds the tile.
                if (current > indexToFind)
                {
                    // compute index of tile within zone
                    int deltaIndex = indexToFind - current + zone.GetZoneTilesCount();
                    // deltaIndex is the index minus the tiles of earlier zones. Example: zones of
                    // 10 and 6 tiles give total 16; index 12 is not passed by 10 in the first zone
                    // but is by 16 in the second, so deltaIndex = 12 - 16 + 6 = 2.
                    Vector3Int chosenTilePos = zone.GetZoneTiles()[deltaIndex];

                    // check that tile + 1 in respective orthogonal direction is valid, at leaast one
                    if (!IsValidPosition(chosenTilePos) || 
                        (!IsValidPosition(chosenTilePos + new Vector3Int(1,0,0)) &&
                        !IsValidPosition(chosenTilePos + new Vector3Int(-1, 0, 0)) &&
                        !IsValidPosition(chosenTilePos + new Vector3Int(0, 1, 0)) &&
                        !IsValidPosition(chosenTilePos + new Vector3Int(0, -1, 0))))
                    {
                        // A rejected tile only ends this draw; the outer loop draws again.
                        break;
                    }

                    // The tile's own location targetable becomes the date target.
                    randomTargetable = WorldManager.instance.mapData[chosenTilePos.x, chosenTilePos.y].locationTargetable;
                    break;
                }
            }
            if (randomTargetable != null)
            {
                break;
            }
        }

        if (randomTargetable == null)
        {
            return null;
        }

        uint worldTime = GameManager.instance.GetWorldTime();
        // With a romance the NPC only considers that partner; a romance without an active NPC
        // yields no edge.
        if (npc.GetRomance() != null)
        {
            // only look at current partner
            if (npc.GetRomance().HasActiveNPC())
            {
                float priority;
                if (TestPartnerForDate(npc, npc.GetRomance().activeNPC, worldTime, out priority, node.GetGoal()))
                {
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, randomTargetable, npc.GetRomance().activeNPC.AIAgent, null);
                }
            }
        }
        else
        {
            // Without a romance, candidates are relationships whose other NPC is active and shares
            // mutual interests.
            WeakReferenceCollection personalRelationshipsCollection = npc.PersonalRelationships;
            List<PotentialDate> potentialDates = new List<PotentialDate>();
            foreach (KeyValuePair<BaseNPC, PersonalRelationship> entry in personalRelationshipsCollection.GetDictionary())
            {
                BaseNPC datePartner = entry.Key;
                if (datePartner != null && datePartner.HasActiveNPC() && entry.Value.HasMutalInterests())
                {
                    potentialDates.Add(new PotentialDate { dateSubject = datePartner.activeNPC, relationshipValue  = entry.Value.GetRelationshipValue() });
                }
            }

            // Sorts ascending by relationship value, so the lowest value is tested first; equal
            // values compare as 0 and List.Sort gives them no fixed order.
            potentialDates.Sort((PotentialDate dateA, PotentialDate dateB) => { if (dateA.relationshipValue != dateB.relationshipValue) { return Math.Sign(dateA.relationshipValue - dateB.relationshipValue); } else { return 0; } });

            foreach (PotentialDate date in potentialDates)
            {
                // reminder: this isn't necessarily calling the academia partner, the partner could also be a lovee!
                float priority;
                if (TestPartnerForDate(npc, date.dateSubject, worldTime, out priority, node.GetGoal()))
                {
                    // The first accepting candidate ends the search; the edge carries the drawn
                    // tile and that partner's agent.
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, randomTargetable, date.dateSubject.AIAgent, null);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The cooperator's edge has no target and no partner; the location and pairing come from the
    /// initiator's edge.
    /// </summary>
    public override GOAPPlanner.GOAPEdge CalculateContextAsCooperator(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null);
    }

    /// <summary>
    /// Repeats the initiator's partner search against currentGoal without drawing a tile, reporting
    /// the first accepting partner and its priority, or null and 0 when none accepts.
    /// </summary>
    public override void FindPartnerAsInitiator(out AIAgent finalAgent, out float finalPriority)
    {
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        uint worldTime = GameManager.instance.GetWorldTime();

        finalPriority = 0;
        finalAgent = null;

        if (npc.GetRomance() != null)
        {
            // only look at current partner
            if (npc.GetRomance().HasActiveNPC())
            {
                float priority;
                if (TestPartnerForDate(npc, npc.GetRomance().activeNPC, worldTime, out priority, AIAgent.currentGoal))
                {
                    finalPriority = priority;
                    finalAgent = npc.GetRomance().activeNPC.AIAgent;
                    return;
                }
            }
        }
        else
        {
            WeakReferenceCollection personalRelationshipsCollection = npc.PersonalRelationships;
            List<PotentialDate> potentialDates = new List<PotentialDate>();
            foreach (KeyValuePair<BaseNPC, PersonalRelationship> entry in personalRelationshipsCollection.GetDictionary())
            {
                BaseNPC datePartner = entry.Key;
                if (datePartner != null && datePartner.HasActiveNPC() && entry.Value.HasMutalInterests())
                {
                    potentialDates.Add(new PotentialDate { dateSubject = datePartner.activeNPC, relationshipValue = entry.Value.GetRelationshipValue() });
                }
            }

            potentialDates.Sort((PotentialDate dateA, PotentialDate dateB) => { if (dateA.relationshipValue != dateB.relationshipValue) { return Math.Sign(dateA.relationshipValue - dateB.relationshipValue); } else { return 0; } });

            foreach (PotentialDate date in potentialDates)
            {
                float priority;
 
                // date partner's priority is calculated by going on a date with this NPC
                if (TestPartnerForDate(npc, date.dateSubject, worldTime, out priority, AIAgent.currentGoal))
                {
                    finalPriority = priority;
                    finalAgent = date.dateSubject.AIAgent;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Candidate date partner paired with the relationship value used to order the candidates.
    /// </summary>
    struct PotentialDate
    {
        public ActiveNPC dateSubject;
        public float relationshipValue;
    }

    /// <summary>
    /// A tile is usable when it lies inside the map, has nonzero NPC friction, has no structure or
    /// wall, and its location targetable is not reserved. The bounds test runs first, so the
    /// mapData lookups are never reached for off-map positions.
    /// </summary>
    private bool IsValidPosition(Vector3Int pos)
    {
        return WorldManager.IsWithinMapBoundaries(pos) && 
            WorldManager.instance.mapData[pos.x, pos.y].GetNPCFriction() != 0 &&
            WorldManager.instance.mapData[pos.x, pos.y].structure == null &&
            WorldManager.instance.mapData[pos.x, pos.y].wall == null &&
            !WorldManager.instance.mapData[pos.x, pos.y].locationTargetable.IsReserved();
    }

    /// <summary>
    /// When the partner already targets this same activity, returns the location targetables around
    /// the partner's target, nearest to this agent first.
    /// </summary>
    public override List<IAITargetable> GetValidTargetsInCooperation(Dictionary<ResourceName, int> targetProduction)
    {
        if (PartnerHasTargetOfSameActivity())
        {
            Vector3Int coordinates = AIAgent.reservedByPartner.GetCurrentActivityTarget().GetPosInGrid();
            return SortTargetsByDistance(WorldManager.instance.GetLocationTargetablesAsEmpltyPlus(coordinates), AIAgent.GetPosInGrid());
        } else
        {
            // will happen when act A is reserved by activity B, but not participating in B
            IAITargetable target;
            //will happen as 2nd partner of activity
            target = AIAgent.CAPlanStep.executionTarget;
            
            //will happen as 1st partner of activity
            if (target == null)
            {
                // Otherwise takes the target from the partner's current step if it is this
                // activity, else from the first step in the partner's plan with the same activity
                // full name.
                if (AIAgent.reservedByPartner.CAPlanStep.activity.GetActivityFullName().Equals(GetActivityFullName()))
                {
                    target = AIAgent.reservedByPartner.CAPlanStep.executionTarget;
                } else
                {
                    foreach (ActivityPlanStep step in AIAgent.reservedByPartner.CAPlan)
                    {
                        if (step.activity.GetActivityFullName().Equals(GetActivityFullName()))
                        {
                            target = step.executionTarget;
                            break;
                        }
                    }
                }
            }

            if (target == null)
            {
                // should not happen
                return null;
            }

            // A found target is returned as the only candidate.
            List<IAITargetable> list = new List<IAITargetable>();
            list.Add(target);
            return list;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// Waits for the partner, then runs the timed date. The early exits report failure before the
    /// visual state is changed, so they need no restore.
    /// </summary>
    protected override IEnumerator ExecuteActivitySteps()
    {
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return WaitForPartner();

        if (!partnerArrived || AIAgent.reservedPartner == null || executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }
        
        ActiveNPC npc = (ActiveNPC)AIAgent.AIAgentType;
        ActiveNPC partner = (ActiveNPC)AIAgent.reservedPartner.AIAgentType;
        if (partner.worldNPC == null)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // only having one actor initiate the rotation
        npc.RotateToPositionIdle(npc.GetPosInGrid(), new List<Vector3Int>() { AIAgent.reservedPartner.GetPosInGrid() });
        uint worldTime = GameManager.instance.GetWorldTime();
        // Stamped before the timed run, so it is set even if the date is later interrupted.
        npc.worldNPC.lastInteractionTimestamp = worldTime;
        // The interaction time is stamped only if the partner is in this NPC's relationships.
        PersonalRelationship dateRelationship;
        if (npc.PersonalRelationships.GetDictionary().TryGetValue(partner.baseNPC, out dateRelationship))
        {
            dateRelationship.SetPerformedInteraction(worldTime);
        }

        // Head gear is hidden for the run and set back to Full at the end, whether or not the run
        // was interrupted.
        npc.SetNPCVisualState(NPCVisualState.NoHeadGear);
        yield return ExecuteForTimeWithPartner(true);
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        // Only an agent whose plan step names a cooperativePartner calls InteractDate; the
        // cooperator's edge is built without one.
        if (executedSuccessfuly && AIAgent.CAPlanStep.cooperativePartner != null)
        {
            npc.InteractDate(partner);
        }

        // tracks dates with baseNPCs that have activeNPCs in game (basically won't trigger for lovers or new contacts)
        if (partner.baseNPC != null && npc.PersonalRelationships.GetDictionary().ContainsKey(partner.baseNPC))
        {
            npc.worldNPC.SetPerformedDate();
        }

        npc.SetNPCVisualState(NPCVisualState.Full);

        ResetTimePassed();
    }
}
