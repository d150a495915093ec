/*
 * Shared base for activities that flee combat, giving subclasses two steps. First,
 * GetValidDirectionsByFocusedUs starts from eight unit directions (four axes and four diagonals)
 * and drops those that point too far back toward any agent focused on us. Second,
 * SortBestFleeDirection orders the remaining directions by how closely they match the summed
 * away-from-threat vector. Subclasses call these in that order and then probe the directions best
 * first. Fleeing is not penalisable, accepts no targetables, reserves no access points and has no
 * cost.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ACFleeFromCombat : AIActivity
{
    public override bool ActivityIsPenalisable { get { return false; } }

    public ACFleeFromCombat(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None) {
        AddStateEffect("Agent_fleeFight", true, true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable) {
        return false;
    }

    protected List<Vector3> GetValidDirectionsByFocusedUs(List<AIAgent> targetUs, Vector3 ourTrans) {
        // don't run opposite to the direction
        float clampMax = Mathf.Sqrt(0.5f);
        float clampMin = -clampMax;
        List<Vector3> directions = new List<Vector3> {
            new Vector3(1, 0, 0),
            new Vector3(-1, 0, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, -1, 0),
            new Vector3(clampMax, clampMax, 0),
            new Vector3(clampMax, clampMin, 0),
            new Vector3(clampMin, clampMax, 0),
            new Vector3(clampMin, clampMin, 0),
        };

        for (int i = 0; i < directions.Count; i++) {
            bool isOutbound = false;
            foreach (var focusedUs in targetUs) {
                Vector3 dir = ourTrans - focusedUs.transform.position;
                // A threat standing exactly at our position gives a zero vector, and it is skipped
                // rather than normalized.
                if (dir.sqrMagnitude > 0f &&
                    Vector3.Dot(directions[i], dir.normalized) < clampMin) {
                    isOutbound = true;
                    break;
                }
            }
            
            if (isOutbound) {
                // Stepping i back after RemoveAt keeps the index on the element that shifted into
                // this slot, so no direction is skipped.
                directions.RemoveAt(i);
                i--;
            }
        }
        return directions;
    }

    protected void SortBestFleeDirection(List<AIAgent> targetUs, List<Vector3> directions, Vector3 ourTrans) {
        Vector3 bestFleeDirection = Vector3.zero;
        foreach (var focusedUs in targetUs) {
            Vector3 dir = ourTrans - focusedUs.transform.position;
            if (dir.sqrMagnitude > 0f) {
                // Unit vectors are summed, so each threat counts equally however far away it is.
                bestFleeDirection += dir.normalized;
            }
        }
        bestFleeDirection.z = 0f;
        // If the away vectors cancel out (for example, two threats on opposite sides) or none was
        // usable, a random direction from the unit circle is used instead.
        if (bestFleeDirection.sqrMagnitude == 0f) {
            bestFleeDirection = Random.insideUnitCircle;
        }
        bestFleeDirection.Normalize();
        // The comparator returns the sign of bDot minus aDot, which sorts by descending dot
        // product and puts the best-aligned direction first.
        directions.Sort((Vector3 dirA, Vector3 dirB) => {
            float aDot = Vector3.Dot(dirA, bestFleeDirection);
            float bDot = Vector3.Dot(dirB, bestFleeDirection);
            if (aDot == bDot) {
                return 0;
            }
            return System.Math.Sign(bDot - aDot);
        });
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction) {
        return GetValidTargetByPlannedTarget();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) {
        return null;
    }
}
