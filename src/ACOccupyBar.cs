/*
 * Lets an NPC plan and keep standing at a tavern bar, with weight 4. Planning aborts when any bar
 * in activityTargets has a reserver whose current goal is GOccupyBar or GRefillBar. Otherwise it
 * picks the nearest bar not marked for removal that has alcohol or food, or any such bar if the
 * family has a free inn bed. ShouldStandInBar repeats these tests while the NPC stands at the bar.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Basic stay in tavern action for NPCs
/// </summary>
public class ACOccupyBar : OccupyBarActivity {
    public ACOccupyBar(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments) {
        weight = 4;
    }

    /// <summary>
    /// Eligibility comes from GOccupyBarNormal.ValidateTargetabeForOccupyAndRefill, which receives
    /// the agent as well as the target.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable) {
        return GOccupyBarNormal.ValidateTargetabeForOccupyAndRefill(targetable, AIAgent);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node) {
        if (activityTargets.Count == 0) {
            return null;
        }

        List<IAITargetable> orderedTargets = SortTargetsByDistance(activityTargets, AIAgent.GetPosInGrid());
        foreach (IAITargetable target in orderedTargets) {
            // One conflicting reserver on any bar ends planning entirely; it does not just skip
            // that bar.
            foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers()) {
                if (reserver.currentGoal != null) {
                    // A single member of the family is already refilling the bar - drop out
                    if (reserver.currentGoal is GOccupyBar || reserver.currentGoal is GRefillBar) {
                        return null;
                    }
                }
            }
        }
        
        // At least one of the bars here should be able to satisfy the demand
        ActiveOrganization organizationForInn = AIAgent.AIAgentType.GetActiveOrganization();
        foreach (IAITargetable target in orderedTargets) {
            BarStorageStructureBehavior barStorageBehavior = ((Structure) target).GetStructureBehavior() as BarStorageStructureBehavior;
            if (((Structure) target).IsMarkedForRemoval()) {
                continue;
            }
            // FamilyHasFreeInnBed does not depend on the bar. When the organization has a free
            // bed, the nearest bar not marked for removal qualifies even if it holds no alcohol or
            // food.
            if (!barStorageBehavior.HasAlcohol() && !barStorageBehavior.HasFood() && 
                !VisitorManager.instance.FamilyHasFreeInnBed(organizationForInn)) {
                continue;
            }
            return new GOAPPlanner.GOAPEdge(this, target, null, null, stateEffects, statePreconditions, node, weight, null);
        }
        return null;
    }

    protected override bool ShouldStandInBar(BarStorageStructureBehavior currentBarStorage, ActiveOrganization activeOrganization,
        IAITargetable currentTarget, bool ignoreRefill = false) {
        if (!currentBarStorage.HasAlcohol() && !currentBarStorage.HasFood() && 
            !VisitorManager.instance.FamilyHasFreeInnBed(activeOrganization)) {
            return false; // Should not stand in an empty bar, drop out
        }
        
        if (currentBarStorage.GetStructure().IsMarkedForRemoval()) {
            return false;
        }

        // Reservers of currentTarget are skipped, so only agents reserving other bars in
        // activityTargets can make this return false.
        foreach (IAITargetable target in activityTargets) {
            // One of the family members is already refilling the bar - drop out
            if (target != currentTarget) {
                foreach (AIAgent reserver in target.GetCurrentAndPlannedReservers()) {
                    if (reserver.currentGoal != null) {
                        if (reserver.currentGoal is GOccupyBar) {
                            return false;
                        }

                        // With ignoreRefill set, a refilling reserver elsewhere is tolerated, but
                        // an occupying one still ends the stay.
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
