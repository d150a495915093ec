/*
 * Plans and runs an NPC's visit to a theatre play. During planning, TryCalculateContext offers the
 * visit directly when the NPC already holds a chair in a theatre zone. Otherwise, if the NPC's
 * organization owns no theatre, it offers the visit behind a chair-purchase precondition, provided
 * some ready theatre has an actor playing and a chair that can be bought. TryGetValidTargets then
 * returns the NPC's own chair. ExecuteActivitySteps sits there from the start hour to the end hour
 * and then restores self-expression and social needs. The theatre hours come from TheatreManager's
 * theatreData and are checked both in target selection and in execution.
 */
using Needs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACSeeTheatrePlay : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;

    /// <summary>
    /// Used instead of statePreconditions when the NPC has no chair yet, so the plan must first
    /// reach the chair-purchase state.
    /// </summary>
    List<Tuple<string, bool>> purchasePrecondition;

    public ACSeeTheatrePlay(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_seeTheatrePlay", true);
        weight = 4;
        purchasePrecondition = new List<Tuple<string, bool>>
        {
            new Tuple<string, bool>("NPC_purchaseTheatreChair", true),
        };
    }

    /// <summary>
    /// Rejects every targetable; the only target comes from TryGetValidTargets below.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable) => false;



    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        // An NPC that holds a chair gets an edge with the ordinary preconditions, but only while
        // the chair's structure lies in a zone with theatre behaviour.
        if (npc.HasTheatreChair())
        {
            Zone zone = npc.GetTheatreChair().GetStructure().GetOwningZone();

            if (zone == null || !(zone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior))
            {
                return null;
            }

            return new GOAPPlanner.GOAPEdge(
                    this, AIAgent, null, null, stateEffects, statePreconditions,
                    node, weight,
                    null, null, null, null, null
                );
        }

        // Without a chair, an organization that already owns any theatre zone gets no edge here.
        foreach (Zone zone in npc.GetActiveOrganization().GetOwnedZones(false))
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior)
            {
                // there's already an owned theatre. don't try to allow NPC to buy one
                return null;
            }
        }

        // sort zones based on how far away they are from this AI
        Vector3Int agentPos = AIAgent.GetPosInGrid();
        List<Zone> zones = TheatreManager.instance.GetTheatreZones();
        // Sorts the manager's list by squared grid distance from each zone pivot to the agent,
        // which keeps the comparison in integers without a square root.
        zones.Sort((zoneA, zoneB) =>
        {
            int distA = (zoneA.zonePivot - agentPos).sqrMagnitude;
            int distB = (zoneB.zonePivot - agentPos).sqrMagnitude;
            if (distA == distB)
                return 0;

            return distB - distA;
        });

        foreach (Zone zone in zones)
        {
            List<Structure> scenes = TheatreManager.instance.GetTheatreScenes(zone);
            List<Structure> chairs = TheatreManager.instance.GetTheatreChairs(zone);
            // theatre is not ready, skip
            if (chairs.Count == 0 || scenes.Count == 0) continue;

            // Set once any scene in this zone is reserved by an agent whose current goal is
            // GPlayAtTheatre, and it stays set for the zone's remaining scenes.
            bool anyActorAssigned = false;
            foreach (Structure scene in scenes)
            {
                foreach (AIAgent reserver in scene.GetReservers())
                {
                    if (reserver.currentGoal is GPlayAtTheatre)
                    {
                        anyActorAssigned = true;
                        break;
                    }
                }

                if (anyActorAssigned)
                {
                    // need to test if it can be purchased too, as there's a period of time after the theatre play concludes, but before theatre structures are reverted.
                    foreach (Structure chair in chairs)
                    {
                        // One purchasable chair is enough; the edge only requires the purchase
                        // state, so it does not name a chair.
                        if ((chair.GetStructureBehavior() as StructureBehavior.ChairBehavior).CanBePurchased())
                        {
                            return new GOAPPlanner.GOAPEdge(
                                this, AIAgent, null, null, stateEffects, purchasePrecondition,
                                node, weight,
                                null, null, null, null, null
                            );
                        }
                    }
                }
            }
        }

        // No edge when no zone is ready, no actor is playing, or no chair can be purchased.
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

        // Past the end hour nothing is returned, so the plan cannot target a play that is over for
        // the day.
        if (WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) >= TheatreManager.instance.theatreData.theatreEndHour)
        {
            // theatre already over for the day
            return null;
        }

        if (!npc.HasTheatreChair())
        {
            return null;
        }

        StructureBehavior.ChairBehavior chair = npc.GetTheatreChair();
        Zone zone = chair.GetStructure().GetOwningZone();

        if (zone == null || !(zone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior))
        {
            // theatre not owned by NPC. should not happen
            return null;
        }

        List<IAITargetable> targets = new List<IAITargetable>();
        // The single target is the structure of the NPC's own chair.
        targets.Add(chair.GetStructure());

        return targets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The chair's zone is checked again at execution, since time passes between planning and
        // execution.
        Zone zone = (activityExecutionTarget as Structure).GetOwningZone();

        if (zone == null || !(zone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior))
        {
            //theatre not owned by NPC. should not happen
            executedSuccessfuly = false;
            yield break;
        }

        // Any previously occupied targetable is released before the chair is occupied, so the
        // agent holds one spot at a time.
        if (AIAgent.occupiedTargetable != null)
            AIAgent.LeaveTargetable();
        if (activityExecutionTarget is Structure)
            AIAgent.OccupyTargetable(activityExecutionTarget);

        if (WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) >= TheatreManager.instance.theatreData.theatreEndHour)
        {
            // theatre already over for the day
            executedSuccessfuly = false;
            yield break;
        }

        // An NPC that arrives early waits on the chair frame by frame until the start hour, unless
        // interrupted.
        while (!executionInterrupted && WorldTime.GetHourOfDay(GameManager.instance.GetWorldTime()) < TheatreManager.instance.theatreData.theatreStartHour)
            yield return null;
        if (executionInterrupted)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // A positive targetTime is kept; otherwise the duration runs to the end hour. Example: end
        // hour 22 and arrival at 20:00 (72000 s) give 22*3600 - 72000 = 7200 s.
        if (targetTime <= 0f)
        {
            uint dayseconds = WorldTime.GetSecondsOfDay(GameManager.instance.GetWorldTime());
            targetTime = TheatreManager.instance.theatreData.theatreEndHour * 60f * 60f - dayseconds;
        }

        // recalculate zone, in case theatre play started
        zone = (activityExecutionTarget as Structure).GetOwningZone();

        if (zone == null || !(zone.GetZoneBehaviour() is ZoneBehaviors.TheatreBehavior))
        {
            //theatre not owned by NPC. should not happen
            executedSuccessfuly = false;
            yield break;
        }

        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        // Records this NPC as an attendee of the zone before the timed wait, so the record exists
        // even if the wait is interrupted.
        TheatreManager.instance.MarkVisitorAttendedTheatre(npc.baseNPC, zone);

        yield return ExecuteForTime(targetTime, false, showBar: true);

        if (!executionInterrupted)
        {
            executedSuccessfuly = true;

            npc.MarkSawTheatre();

            //need exposure
            SelfExpressionNeedNPCDefinition selfExNeedDef = AIAgent.needs[AgentNeedName.SelfExpression].GetNeedDefinition() as SelfExpressionNeedNPCDefinition;

            zone = (activityExecutionTarget as Structure).GetOwningZone();

            if (zone != null)
            {
                // Skill fraction is the recent average actor skill divided by the max profession
                // level. For example, an average of 6 with a max of 10 gives 0.6, so the restore
                // is the base amount plus 60% of the max skill bonus.
                float skillPercentage = TheatreManager.instance.GetRecentActorAverageSkill(zone) / GameManager.instance.gameSettings.maxProfessionLevel;

                float seeTheatreSatisfied = selfExNeedDef.performActionRestore.percentage + selfExNeedDef.seeTheatreMaxSkillBonus.percentage * skillPercentage;

                AIAgent.needs[AgentNeedName.SelfExpression].DecreaseNeed(seeTheatreSatisfied);

                float otherVisitors = TheatreManager.instance.GetRecentVisitors(zone);
                // Social restore scales with other recent visitors, capped at ten: 4 visitors give
                // 40% of the restore, and 10 or more give all of it.
                float socialSatisfied = ((AIAgent.needs[AgentNeedName.Social].GetNeedDefinition() as SocialNeedNPCDefinition).socialNeedSeeingTheatreRestore.percentage) * Mathf.Min(1f, otherVisitors/10f);
                AIAgent.needs[AgentNeedName.Social].DecreaseNeed(socialSatisfied);
            }
        }

        // Reset so the next run recomputes the duration from the clock; the early exits above
        // return before reaching this reset.
        targetTime = -1;
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;
}
