/*
 * Plans and runs vandalism by an NPC whose criminal act is vandalism in the executing state.
 * TryCalculateContext picks a victim organization, walks its zones nearest first and returns an
 * edge naming the first nearby preferred, then normal, vandalizable object that passes the
 * deterioration and distance checks. TryGetValidTargets recovers that object from the plan.
 * ExecuteActivitySteps faces the object and checks that the agent stands next to it. It then waits
 * until its deterioration level changes or reaches High, before setting the NPC to fleeing and
 * recording the act against the zone owner.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ACCommitVandalization : ACCommitCrime
{
    /// <summary>
    /// Deterioration level seen when execution began; the wait loop ends once the current level
    /// differs from it.
    /// </summary>
    private DamageLevel startDeterioriationLevel;

    public ACCommitVandalization(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments)
    {
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveOrganization demesneOrganization = PlayerManager.instance.GetActiveRulingOrganization();
        ActiveNPC activeAgentType = AIAgent.AIAgentType as ActiveNPC;
        ActiveOrganization thisOrganization = activeAgentType.GetActiveOrganization();
        CriminalActDefinition criminalAct = activeAgentType.GetCriminalAct();
        if (criminalAct == null || activeAgentType.GetCriminalActState() != ActiveNPC.CriminalActState.Executing || criminalAct.criminalActName != CriminalActName.Vandalism)
        {
            return null;
        }

        float relationshipThreshold = criminalAct.relationshipThreshold;
        ActiveOrganization targetOrganization = null;
        bool isDemesne = (thisOrganization == demesneOrganization);
        // Members of the ruling organization may vandalize it too: for them, or for agents whose
        // relations with it are below the threshold, the chance roll alone decides whether the
        // ruling organization is the victim.
        if ( isDemesne || thisOrganization.worldOrganization.organizationRelationships[demesneOrganization.worldOrganization].GetRelationshipValue() < relationshipThreshold)
        {
            if (MathUtils.RollChance(CriminalityManager.instance.criminalityData.demesneOrganizationCriminalActChance))
            {
                targetOrganization = demesneOrganization;
                goto SELECTTARGET;
            }
        }

        // Other candidates need an active organization and a relationship below the threshold, and
        // exclude ruling and clergy organizations; one is picked uniformly.
        List<ActiveOrganization> orgList = new List<ActiveOrganization>();
        foreach (KeyValuePair<WorldOrganization, OrganizationRelationship> kvp in thisOrganization.worldOrganization.organizationRelationships)
        {
            if (kvp.Key.HasActiveOrganization() && kvp.Value.GetRelationshipValue() < relationshipThreshold 
                && kvp.Key.IsRulingOrganization() == false && kvp.Key.IsClergyOrganization() == false)
            {
                orgList.Add(kvp.Key.activeOrganization);
            }
        }

        if (orgList.Count > 0)
        {
            targetOrganization = orgList[Random.Range(0, orgList.Count)];
        }

    SELECTTARGET:
        if (targetOrganization == null)
        {
            return null;
        }

        List<Zone> targetOrgZones;
        // A ruling-organization member hitting its own organization works on every zone with
        // public structures; all other cases use the victim's owned zones.
        if (targetOrganization.IsRulingOrganization() && isDemesne)
        {
            targetOrgZones = new List<Zone>(WorldManager.instance.zonesWithPublicStructures);
        }
        else
        {
            targetOrgZones = new List<Zone>(targetOrganization.GetOwnedZones());
        }
        
        if(targetOrgZones.Count == 0)
        {
            return null;
        }

        Vector3Int agentPos = AIAgent.GetPosInGrid();
        // Copies are sorted by squared distance from each zone pivot, nearest first; e.g. pivots 3
        // and 5 tiles away give 9 minus 25, so the nearer zone comes first.
        targetOrgZones.Sort((Zone zoneA, Zone zoneB) => {
            return (zoneA.zonePivot - agentPos).sqrMagnitude - (zoneB.zonePivot - agentPos).sqrMagnitude;
        });

        int maxDistanceSquared = CriminalityManager.instance.criminalityData.buildingTargetMaxDistance;
        maxDistanceSquared *= maxDistanceSquared;
        foreach (Zone zone in targetOrgZones)
        {
            // The preferred list is copied before shuffling so the zone's own list keeps its order
            // while picks vary between plans.
            List<IAITargetable> preferredTargetables = new List<IAITargetable>(zone.vandalizePreferredTarget);
            Utils.RandomizeList(preferredTargetables);
            foreach (IAITargetable targetable in preferredTargetables)
            {
                int distanceSquared = (targetable.GetPosInGrid() - agentPos).sqrMagnitude;
                // Only objects whose deterioration, as an integer, is below 3 and whose squared
                // distance is below the limit are taken.
                if ((int)(targetable as IDeteriorable).GetDeterioration() < 3 && distanceSquared < maxDistanceSquared)
                {
                    // The edge has no resource cost, targets the agent itself and carries the
                    // chosen object in the argument after weight.
                    return new GOAPPlanner.GOAPEdge(
                        this,
                        AIAgent,
                        null,
                        null,
                        stateEffects,
                        statePreconditions,
                        node,
                        weight,
                        targetable,
                        null,
                        null,
                        null,
                        null);
                }
            }

            // Normal targets are tried only when no preferred one in this zone qualifies, so a
            // nearer zone's normal target wins over a farther zone's preferred one.
            List<IAITargetable> normalTargetables = new List<IAITargetable>(zone.vandalizeNormalTarget);
            Utils.RandomizeList(normalTargetables);
            foreach (IAITargetable targetable in normalTargetables)
            {
                int distanceSquared = (targetable.GetPosInGrid() - agentPos).sqrMagnitude;
                if ((int)(targetable as IDeteriorable).GetDeterioration() < 3 && distanceSquared < maxDistanceSquared)
                {
                    return new GOAPPlanner.GOAPEdge(
                    this,
                    AIAgent,
                    null,
                    null,
                    stateEffects,
                    statePreconditions,
                    node,
                    weight,
                    targetable,
                    null,
                    null,
                    null,
                    null);
                }
            }
        }

        // No zone held a fitting object.
        return null;
    }

    /// <summary>
    /// Same lookup as for theft: current step first, then the first plan step of this activity,
    /// returning its live execution target.
    /// </summary>
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        ActivityPlanStep planStep = null;
        if (AIAgent.CAPlanStep.activity == this)
        {
            planStep = AIAgent.CAPlanStep;
        }
        else
        {
            foreach (ActivityPlanStep step in AIAgent.CAPlan)
            {
                if (step.activity == this)
                {
                    planStep = step;
                    break;
                }
            }
        }

        if (planStep != null)
        {
            IAITargetable executionTarget = planStep.executionTarget;
            if (executionTarget != null && executionTarget.Equals(null) == false)
            {
                List<IAITargetable> targets = new List<IAITargetable>();
                targets.Add(executionTarget);
                return targets;
            }
        }

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        IAITargetable target = activityExecutionTarget;
        IDeteriorable deterirable = target as IDeteriorable;

        // Squares the object covers: its collision mask for structures and decorations, otherwise
        // just its own grid cell.
        List<Vector3Int> occupyingSquares = null;
        Structure structure = target as Structure;
        if(structure != null)
        {
            occupyingSquares = new List<Vector3Int>(structure.GetCollisionMask());
        }

        Decoration decoration = target as Decoration;
        if(decoration != null)
        {
            occupyingSquares = new List<Vector3Int>(decoration.GetCollisionMask());
        }

        if(occupyingSquares == null)
        {
            occupyingSquares = new List<Vector3Int>() { target.GetPosInGrid() };
        }

        AIAgent.AIAgentType.RotateToPositionIdle(AIAgent.GetPosInGrid(), occupyingSquares);
        // Recorded before the adjacency check so GetStartDeterioriationLevel reflects this attempt
        // even if it fails.
        startDeterioriationLevel = deterirable.GetDeterioration();

        bool validTargeting = false;
        // The agent must stand next to at least one covered square; otherwise the act fails
        // without waiting.
        foreach (Vector3Int square in occupyingSquares)
        {
            if (GridObjectUtils.TestPositionIsNeighbour(AIAgent.posInGrid, square))
            {
                validTargeting = true;
                break;
            }
        }

        if(validTargeting == false)
        {
            executedSuccessfuly = false;
            yield break;
        }

        // Waits a frame at a time until interruption, a change of level, or High; an object
        // already at High ends the wait at once.
        while(executionInterrupted == false && 
            deterirable.GetDeterioration() == startDeterioriationLevel &&
            deterirable.GetDeterioration() != DamageLevel.High)
        {
            yield return null;
        }

        // Any exit other than interruption counts as success and sends the NPC fleeing.
        if (executionInterrupted == false)
        {
            executedSuccessfuly = true;
            ActiveNPC anpc = AIAgent.AIAgentType as ActiveNPC;
            anpc.SetCriminalActStateFleeing();

            ActiveOrganization family = deterirable.GetOwningZone()?.GetZoneOwner();
            if (family != null)
            {
                family.SetLastCriminalActAgainstFamily(anpc.GetCriminalAct(), anpc.baseNPC);
            }
        }

    }

    public DamageLevel GetStartDeterioriationLevel()
    {
        return startDeterioriationLevel;
    }
}
