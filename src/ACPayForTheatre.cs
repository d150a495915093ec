/*
 * Lets an NPC buy a theatre chair while a play is running. Planning always offers one edge,
 * targeting the agent itself, that needs the theatre price in Money. TryGetValidTargets walks
 * theatre zones from nearest to farthest and offers stages that someone pursuing GPlayAtTheatre
 * has reserved. It does so only where purchasable chairs outnumber the non-acting reservers.
 * Execution checks the chair and the play before and after the timed wait, then pays the reserved
 * money and reserves the nearest purchasable chair.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPayForTheatre : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }
    public override ResourceFlowTargetType ProductionResourceFlowTargetType { get { return ResourceFlowTargetType.Other; } }
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType { get { return ResourceFlowTargetType.Agent; } }
    public override ResourceConsumeOption ActivityResourceConsumeOption { get { return ResourceConsumeOption.Condition; } }

    public ACPayForTheatre(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_purchaseTheatreChair", true, true);
        // Edge weight for the edge built here; the same value as PayActivity's default.
        weight = 4;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // The edge asks for exactly one ticket price in Money. The same list object is passed for
        // both of the edge's resource arguments.
        List<ResourceCostTuple> production = new List<ResourceCostTuple>() { new ResourceCostTuple(ResourceName.Money, TheatreManager.instance.theatreData.theatrePrice) };

        return new GOAPPlanner.GOAPEdge(this, AIAgent, production, production, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int agentPos = AIAgent.GetPosInGrid();

        List<Zone> theatreZones = TheatreManager.instance.GetTheatreZones();
        // Sort is by ascending squared distance, so nearer zones come first in the target list.
        theatreZones.Sort((zoneA, zoneB) =>
        {
            // The comparator returns the difference of squared distances. With distA 25 and distB
            // 9 it returns 16, so zone B sorts first.
            int distA = (zoneA.zonePivot - agentPos).sqrMagnitude;
            int distB = (zoneB.zonePivot - agentPos).sqrMagnitude;

            if (distA == distB)
                return 0;

            return distA - distB;
        }
        );
        List<IAITargetable> targetables = new List<IAITargetable>();

        foreach(Zone theatreZone in theatreZones)
        {
            List<Structure> theatreStages = TheatreManager.instance.GetTheatreScenes(theatreZone);
            List<Structure> theatreChairs = TheatreManager.instance.GetTheatreChairs(theatreZone);

            // Counts every stage reservation in the zone.
            int reserverCount = GetAlLReserveresCount(theatreStages);
            // Counts only the reservations whose current goal is not GPlayAtTheatre.
            int nonActingReserverCount = GetNonActingReserveres(theatreStages);

            // When the two counts are equal, no reserver is acting, and that includes the case of
            // no reservers at all. Such zones have no play and are skipped, as are zones with no
            // chairs or no stages.
            if (reserverCount == nonActingReserverCount || theatreChairs.Count == 0 || theatreStages.Count == 0)
            {
                continue;
            }

            List<IAITargetable> sortedTargets = SortTargetsByDistance(new List<IAITargetable>(theatreStages), agentPos);

            int freeSlots = 0;

            foreach(Structure chairStructure in theatreChairs)
            {
                StructureBehavior.ChairBehavior chairBehavior =  chairStructure.GetStructureBehavior() as StructureBehavior.ChairBehavior;

                if (chairBehavior.CanBePurchased())
                {
                    freeSlots++;
                }
            }

            // Each non-acting reserver is treated as already claiming a chair. With 3 purchasable
            // chairs and 3 non-acting reservers the zone is skipped, while 4 chairs would leave 1
            // to buy.
            if (freeSlots <= nonActingReserverCount)
            {
                continue;
            }


            // Stages are added nearest first within each zone, and zones follow their own distance
            // order, but only stages with an acting reserver are added.
            foreach (IAITargetable target in sortedTargets)
            {
                if (StageIsPlaying(target))
                {
                    targetables.Add(target);
                }
            }
        }
        

        // An empty result is reported as null rather than as an empty list.
        if (targetables.Count == 0)
        {
            return null;
        }

        return targetables;
    }

    /// <summary>
    /// Sums the reservers of every stage. An agent reserving two stages is counted twice.
    /// </summary>
    public int GetAlLReserveresCount(List<Structure> stages)
    {
        int reserveresCount = 0;

        foreach(Structure stage in stages)
        {
            reserveresCount += stage.GetReservers().Count;
        }

        return reserveresCount;
    }

    /// <summary>
    /// Counts reservers on all the stages whose current goal is not GPlayAtTheatre.
    /// </summary>
    public int GetNonActingReserveres(List<Structure> stages)
    {
        int reserveresCount = 0;

        foreach (Structure stage in stages)
        {
            foreach (AIAgent reserver in stage.GetReservers())
            {
                if (!(reserver.currentGoal is GPlayAtTheatre))
                {
                    reserveresCount += 1;
                }
            }
        }

        return reserveresCount;
    }

    /// <summary>
    /// A stage is playing when at least one of its reservers is currently pursuing GPlayAtTheatre.
    /// </summary>
    private bool StageIsPlaying(IAITargetable stage)
    {
        foreach (AIAgent reserver in stage.GetReservers())
        {
            if (reserver.currentGoal is GPlayAtTheatre)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True as soon as any chair in the zone can still be purchased.
    /// </summary>
    private bool FreeChairExistsForZone(Zone zone)
    {
        foreach (Structure chairStructure in TheatreManager.instance.GetTheatreChairs(zone))
        {
            StructureBehavior.ChairBehavior chairBehavior = chairStructure.GetStructureBehavior() as StructureBehavior.ChairBehavior;

            if (chairBehavior.CanBePurchased())
            {
                return true;
            }
        }

        return false;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
        // The execution target is treated as the stage structure chosen by TryGetValidTargets.
        Structure structure = activityExecutionTarget as Structure;

        Zone zone = structure.GetOwningZone();

        // Both conditions are checked up front so that no time is spent waiting for a play that is
        // gone or has no free seat.
        bool chairDoesNotExist = zone == null || !FreeChairExistsForZone(zone);
        bool playStageIsDismantled = zone == null || !StageIsPlaying(structure);

        if (chairDoesNotExist || playStageIsDismantled)
        {
            executedSuccessfuly = false;
            yield break;
        }

        float targetTime = CalculateTargetTime(baseExecutionTime);
        // The timed wait comes before any payment, so the checks below run again on its result.
        yield return ExecuteForTime(targetTime, false);



        //If the chair disappears whilst we're executing make sure to not do it,
        if (zone == null || !FreeChairExistsForZone(zone) || !StageIsPlaying(structure))
        {
            executedSuccessfuly = false;
            yield break;
        }
        // Payment happens only if the wait was not interrupted. When it was, executedSuccessfuly
        // is not assigned here.
        if (!executionInterrupted)
        {
            Dictionary<ResourceName, int> resourcesToPay = AIAgent.GetReservedResources();

            executedSuccessfuly = AIAgent.ProcessTransaction(resourcesToPay);

            if (executedSuccessfuly)
            {
                // After a successful payment, the chairs of the stage's zone are searched nearest
                // first and the first purchasable one is reserved for the NPC.
                foreach (IAITargetable chair in SortTargetsByDistance(new List<IAITargetable>(new List<Structure>(TheatreManager.instance.GetTheatreChairs(zone))), npc.GetPosInGrid()))
                {
                    StructureBehavior.ChairBehavior behavior = (StructureBehavior.ChairBehavior)((Structure)chair).GetStructureBehavior();

                    if (behavior.CanBePurchased())
                    {
                        behavior.ReserveAsTheatreChair(npc);
                        break;
                    }
                }
            }
        }


    }

    /// <summary>
    /// Payment does not reserve access points on its target.
    /// </summary>
    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    /// <summary>
    /// The cost is whatever the agent still has left to produce, which here is the reserved ticket
    /// money.
    /// </summary>
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return AIAgent.GetRemainingProduction();
    }
}
