/*
 * Keeps an NPC stationed at a guard post until the activity is interrupted. NPCs in the day or
 * night jailor work groups draw from jail guard posts, all others from general guard posts.
 * Planning only checks that some post is unreserved, not marked for removal, and free or already
 * held by this NPC; target listing ranks such posts by the kind of zone that owns them, then by
 * distance. Execution occupies the chosen post and loops each frame, now and then turning the
 * guard's visuals, until interrupted or the post is marked for removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACHoldGuard : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable { get { return true; } }

    public ACHoldGuard(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments, "")
    {
        AddStateEffect("NPC_holdGuard", true, true);
        weight = 5;
    }

    /// <summary>
    /// Always false: posts come from MilitaryManager lists, not from the activity's own target
    /// list.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Guarding);
    }

    /// <summary>
    /// The edge carries no target; it only states that a usable post exists, and the post is chosen
    /// later in TryGetValidTargets. A post this NPC already occupies counts as usable.
    /// </summary>
    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC myNPC = AIAgent.AIAgentType as ActiveNPC;
        List<Structure> potenitalStructures;
        if (myNPC.GetAssignedWorkGroupName() == WorkGroupName.DayJailors || myNPC.GetAssignedWorkGroupName() == WorkGroupName.NightJailors)
            potenitalStructures = MilitaryManager.instance.GetJailGuardPosts();
        else
            potenitalStructures = MilitaryManager.instance.GetGuardPosts();

        foreach (Structure structure in potenitalStructures)
        {
            Structure validStructure = structure;
            // Checks the isMarkedToBeRemoved field, while TryGetValidTargets calls
            // IsMarkedForRemoval.
            if (!structure.IsOrHasPlannedReservers(AIAgent) && !validStructure.isMarkedToBeRemoved)
            {
                // The cast assumes every guard post has an ObservingStationBehavior.
                StructureBehavior.ObservingStationBehavior guardPost = validStructure.GetStructureBehavior() as StructureBehavior.ObservingStationBehavior;
                if (!guardPost.HasOccupier() || guardPost.GetOccupier() == myNPC)
                    return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, null, null, null, null, null);
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActiveNPC myNPC = AIAgent.AIAgentType as ActiveNPC;
        List<Structure> potenitalStructures;
        if (myNPC.GetAssignedWorkGroupName() == WorkGroupName.DayJailors || myNPC.GetAssignedWorkGroupName() == WorkGroupName.NightJailors)
            potenitalStructures = MilitaryManager.instance.GetJailGuardPosts();
        else
            potenitalStructures = MilitaryManager.instance.GetGuardPosts();

        // One bucket per zone category; the buckets set the final order of posts.
        List<IAITargetable> manours = new List<IAITargetable>();
        List<IAITargetable> villas = new List<IAITargetable>();
        List<IAITargetable> rulerBuildings = new List<IAITargetable>();
        List<IAITargetable> minorArtisanBuildings = new List<IAITargetable>();
        List<IAITargetable> clergyBuildings = new List<IAITargetable>();
        List<IAITargetable> publicBuildings = new List<IAITargetable>();
        List<IAITargetable> otherBuildings = new List<IAITargetable>();

        ActiveOrganization rulerActiveOrga = PlayerManager.instance.GetActiveRulingOrganization();
        ActiveOrganization activeClergyOrga = ClergyManager.instance.GetActiveClergyFamily();

        foreach (Structure structure in potenitalStructures)
        {
            Structure validStructure = structure;
            if (structure.IsMarkedForRemoval() || structure.IsOrHasPlannedReservers(AIAgent))
                continue;

            StructureBehavior.ObservingStationBehavior guardPost = validStructure.GetStructureBehavior() as StructureBehavior.ObservingStationBehavior;
            if (guardPost.HasOccupier() && guardPost.GetOccupier() != myNPC)
                continue;

            // Posts outside any zone go to the last bucket.
            Zone zone = validStructure.GetOwningZone();
            if (zone == null)
            {
                otherBuildings.Add(structure);
                continue;
            }

            ZoneBehavior zoneBehavior = zone.GetZoneBehaviour();
            // The first matching branch wins: a villa zone owned by the ruler goes to villas, and
            // a public or inn zone owned by the clergy goes to public buildings.
            if (zoneBehavior is ZoneBehaviors.ManorBehavior)
                manours.Add(structure);
            else if (zone.GetZoneAsset().zoneName == ZoneName.Villa)
                villas.Add(structure);
            else if (zoneBehavior is ZoneBehaviors.PublicBehavior || zoneBehavior is ZoneBehaviors.InnBehavior)
                publicBuildings.Add(structure);
            else if (zone.GetZoneOwner() == rulerActiveOrga)
                rulerBuildings.Add(structure);
            else if (zone.GetZoneOwner() == activeClergyOrga)
                clergyBuildings.Add(structure);
            else if (zone.GetZoneOwner() != null && zone.GetZoneOwner().IsArtisanFamilyBusiness())
                minorArtisanBuildings.Add(structure);
            else
                otherBuildings.Add(structure);
        }

        // Buckets are joined in a fixed order, each sorted by distance, so a distant manor post
        // still comes before a near villa post. Artisan posts come before clergy posts here even
        // though the clergy test runs first above.
        List<IAITargetable> results = new List<IAITargetable>(potenitalStructures.Count);

        Vector3Int myPos = AIAgent.GetPosInGrid();
        results.AddRange(SortTargetsByDistance(manours, myPos));
        results.AddRange(SortTargetsByDistance(villas, myPos));
        results.AddRange(SortTargetsByDistance(rulerBuildings, myPos));
        results.AddRange(SortTargetsByDistance(minorArtisanBuildings, myPos));
        results.AddRange(SortTargetsByDistance(clergyBuildings, myPos));
        results.AddRange(SortTargetsByDistance(publicBuildings, myPos));
        results.AddRange(SortTargetsByDistance(otherBuildings, myPos));

        // Null rather than an empty list when no post is free.
        if (results.Count == 0)
            return null;

        return results;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // Leaves any previously held targetable before occupying the post.
        IAITargetable target = activityExecutionTarget;
        if (AIAgent.IsOccupyingTargetable())
            AIAgent.LeaveTargetable();

        if(activityExecutionTarget is Structure)
            AIAgent.OccupyTargetable(target);

        Structure str = target as Structure;
        StructureBehavior.ObservingStationBehavior observingStation = str.GetStructureBehavior() as StructureBehavior.ObservingStationBehavior;

        // The activity has no end time; only an interruption or removal of the post ends it.
        while (executionInterrupted == false && str.isMarkedToBeRemoved == false)
        {
            float timeDelta = GameManager.instance.GetGameTimeSecondsDelta();
            // The chance per frame is 1 − 0.99972224^dt, so split frames add up like one long
            // frame. Over 3600 game seconds the chance of no turn is about 0.99972224^3600 ≈ 0.37,
            // which matches a rate of one turn per hour.
            if (MathUtils.RollChance(1- Mathf.Pow(0.99972224f, timeDelta) )){// on average once per game hour
                // Range(0, 4) gives 0–3, so the facing is 0, 90, 180 or 270 degrees.
                observingStation.SetNPCVisualsInside(AIAgent.AIAgentType as ActiveNPC, UnityEngine.Random.Range(0, 4) * 90 /*rounded to 90 degrees*/ );
            }
            yield return null;
        }

        // Success is reported whenever the loop ends, interruption included.
        ResetTimePassed();
        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        // No additional resource required
        return null;
    }
}
