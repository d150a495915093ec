/*
 * Lets an NPC plan and keep standing at a celebration bar, with weight 2. Planning needs a goal
 * with a zone. It aborts when any celebration bar among allTargets has a reserver occupying or
 * refilling a bar. Otherwise it picks the nearest bar not marked for removal that has alcohol or
 * food. ShouldStandInBar applies the same stock and removal tests while the NPC stands there. It
 * also ends the stay if another activity target has an occupying reserver, or a refilling one
 * unless refills are ignored.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Basic stay in celebration bar action for NPCs
/// </summary>
public class ACOccupyCelebrationBar : OccupyBarActivity {
    public ACOccupyCelebrationBar(AIAgent aiAgent, ActivitySFXData sfxData,List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) {
        weight = 2;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return GOccupyBarCelebration.ValidateTargetabeForOccupyAndRefill(targetable, AIAgent);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        // Planning reads allTargets, while ShouldStandInBar below reads activityTargets.
        if (allTargets.Count == 0) {
            return null;
        }

        // No edge is offered when the node's goal has no zone.
        if (node.GetGoal().GetZone() == null) {
            return null;
        }
        
        List<IAITargetable> orderedTargets = SortTargetsByDistance(allTargets, AIAgent.GetPosInGrid());
        foreach (IAITargetable target in orderedTargets) {
            // Only targets that PublicCelebrationManager accepts as celebration bars are checked
            // for conflicting reservers. The stock loop below does not repeat that test.
            if (PublicCelebrationManager.instance.ValidateIsCelebrationBar(target as Structure)) {
                foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers()) {
                    if (reserver.currentGoal != null) {
                        // A single member of the family is already refilling the bar - drop out
                        if (reserver.currentGoal is GOccupyBar || reserver.currentGoal is GRefillBar) {
                            return null;
                        }
                    }
                }
            }
        }
        
        // At least one of the bars here should be able to satisfy the demand
        foreach (IAITargetable target in orderedTargets) {
            BarStorageStructureBehavior barStorageBehavior = ((Structure) target).GetStructureBehavior() as BarStorageStructureBehavior;
            if (((Structure) target).IsMarkedForRemoval()) {
                continue;
            }
            // A free inn bed cannot make an empty bar qualify here; the bar needs alcohol or food.
            if (!barStorageBehavior.HasAlcohol() && !barStorageBehavior.HasFood()) {
                continue;
            }
            return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions,
                node, weight);
        }

        return null;
    }

    protected override bool ShouldStandInBar(BarStorageStructureBehavior currentBarStorage, ActiveOrganization activeOrganization,
        IAITargetable currentTarget, bool ignoreRefill = false) {
        if (!currentBarStorage.HasAlcohol() && !currentBarStorage.HasFood()) {
            return false; // Should not stand in an empty bar, drop out
        }

        if (currentBarStorage.GetStructure().IsMarkedForRemoval()) {
            return false;
        }
        
        foreach (IAITargetable target in activityTargets) {
            // One of the family members is already refilling the bar - drop out
            if (target != currentTarget) {
                foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers()) {
                    if (reserver.currentGoal != null) {
                        if (reserver.currentGoal is GOccupyBar) {
                            return false;
                        }

                        // With ignoreRefill set, a refilling reserver elsewhere is tolerated, but
                        // an occupying one is not.
                        if (!ignoreRefill && reserver.currentGoal is GRefillBar) {
                            return false;
                        }
                    }
                }
            }
        }
        return true;
    }
}
