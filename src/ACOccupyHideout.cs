/*
 * Lets an NPC with a ranged weapon and nearly full health wait at a Hideout structure. The wait
 * lasts for a time derived from a 3600-second base, or less if it finds an animal to hunt.
 * Planning chooses the nearest hideout not occupied or reserved by someone else. The edge targets
 * the agent itself and carries the hideout as its last argument. TryGetValidTargets later reads
 * the target back from the agent's current plan step. The activity declares the NPC_huntAnimal
 * state effect, has no execution cost and reserves no access points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// AIActivity structure that allows an NPC to occupy a Hideout structure.
/// </summary>
public class ACOccupyHideout : AIActivity {
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACOccupyHideout(AIAgent aiAgent, ActivitySFXData sfxData,List<EquipmentName> bonusEquipments) : 
            base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("NPC_huntAnimal", true, true);
        weight = 8;
        baseExecutionTime = 3600f;
    }

    public override string GetActivityGerund() {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Handling) + " " + 
               LocalizationManager.GetDisplayName(StructureName.Hideout);
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        Structure structure = targetable as Structure;
        return structure != null && structure.GetStructureAsset().structureName == StructureName.Hideout;
    }

    private bool IsOccupiedOrReservedByNPC(StructureBehavior.ObservingStationBehavior observingStationBehavior) {
        List<AIAgent> reservers = observingStationBehavior.GetStructure().GetCurrentAndPlannedReservers();
        // Because && binds tighter than ||, this is true when another agent occupies the station,
        // or when it has reservers and this agent is not one of them. A station reserved by this
        // agent and others together counts as free.
        return observingStationBehavior.HasOccupier() && observingStationBehavior.GetOccupier() != AIAgent.AIAgentType || 
               reservers.Count > 0 && !reservers.Contains(AIAgent);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        // The agent needs a ranged weapon and health of at least 0.99; TryGetValidTargets repeats
        // the same gate.
        if (!AIAgent.AIAgentType.HasRangedWeaponEquipped() || AIAgent.GetCurrentHealthPercentage() < 0.99f) {
            return null;
        }

        List<IAITargetable> orderedTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        foreach (IAITargetable target in orderedTargets) {
            StructureBehavior.ObservingStationBehavior observingStationBehavior = ((Structure) target).GetStructureBehavior() as StructureBehavior.ObservingStationBehavior;
            if (IsOccupiedOrReservedByNPC(observingStationBehavior)) {
                continue;
            }
            // The edge targets the agent itself, with the chosen hideout passed as the final
            // argument.
            return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight, target);
        }

        return null;
    }
    
    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        if (!AIAgent.AIAgentType.HasRangedWeaponEquipped() || AIAgent.GetCurrentHealthPercentage() < 0.99f) {
            return null;
        }
        
        // The Equals(null) test also treats a target that compares equal to null as missing, as
        // destroyed Unity objects do.
        if (AIAgent.CAPlanStep.executionTarget == null || AIAgent.CAPlanStep.executionTarget.Equals(null)) {
            return null;
        }
        
        List<IAITargetable> targets = new List<IAITargetable>();
        targets.Add(AIAgent.CAPlanStep.executionTarget);
        return targets;

    }
    
    protected override IEnumerator ExecuteActivitySteps() {
        IAITargetable target = activityExecutionTarget;
        AIAgent.OccupyTargetable(target, false);

        float toStand = CalculateTargetTime(baseExecutionTime);
        // Adds game-time deltas each frame until the computed duration passes or execution is
        // interrupted.
        while (!executionInterrupted && timePassed <= toStand) {
            float deltaTime = GameManager.instance.GetGameTimeSecondsDelta();
            timePassed += deltaTime;
            
            // Finding an animal to hunt ends the wait at once.
            if (ACHuntWildAnimal.TryFindAnimalToHunt(AIAgent, true)) {
                break;
            }

            yield return null;
        }

        // timePassed is reset. Success is set whether the loop ended by time, by interruption or
        // by a found animal.
        ResetTimePassed();
        executedSuccessfuly = true;
    }
    
    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }
}
