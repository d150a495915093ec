/*
 * Lets an NPC view an art piece to lower its SelfExpression need. Valid targetables are
 * decorations or structures whose asset sets isArt. Planning and target selection both keep only
 * pieces the NPC finds interesting that still have reserver capacity. After an uninterrupted run,
 * the need drops by the piece's artSelfExpressionDecrease. A bonus is added when the piece's zone
 * belongs to the NPC's organization, and the piece is marked as observed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ACObserveArt : AIActivity
{
    public ACObserveArt(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent,
        sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_observedArt", true);
        weight = 5;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        if (targetable is Decoration decoration && decoration.GetDecorationAsset().isArt) {
            return true;
        }

        if (targetable is Structure structure && structure.GetStructureAsset().isArt) {
            return true;
        }
        
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        var npc = AIAgent.AIAgentType as ActiveNPC;
        foreach (var ig in activityTargets) {
            // One qualifying piece is enough for an edge. Capacity counts planned reservers too,
            // so a piece allowing 2 with 2 planned is skipped.
            if (npc.IsArtInteresting(ig) && ig.GetCurrentAndPlannedReservers().Count < ig.GetMaxReservers()) {
                return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
                    parentNode: node, preconditions: this.statePreconditions, weight: weight);
            }
        }
        
        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        var npc = AIAgent.AIAgentType as ActiveNPC;
        List<IAITargetable> res = new List<IAITargetable>();
        foreach (var ig in activityTargets) {
            // The same filter as planning, applied again because reservations may have changed
            // since.
            if (npc.IsArtInteresting(ig) && ig.GetCurrentAndPlannedReservers().Count < ig.GetMaxReservers()) {
                res.Add(ig);
            }
        }

        if (res.Count == 0) {
            return null;
        }

        return AIActivity.SortTargetsByDistance(res, AIAgent.GetPosInGrid());
    }
    
    protected override IEnumerator ExecuteActivitySteps()
    {
        // SelfExpression is paused while viewing and re-enabled afterwards, even on interruption.
        AIAgent.ToggleNeed(Needs.AgentNeedName.SelfExpression, false);
        targetTime = CalculateTargetTime(baseExecutionTime);
        yield return ExecuteForTime(targetTime, false, null, true);
        if (!executionInterrupted) {
            executedSuccessfuly = true;
            ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;
            ActiveOrganization organization = npc.GetActiveOrganization();
            float decreaseAmount = 0;
            Zone zone = null;
            if (activityExecutionTarget is Structure structure) {
                // A structure and a decoration each carry their own decrease amount on their
                // asset.
                decreaseAmount = structure.GetStructureAsset().artSelfExpressionDecrease;
                zone = structure.GetOwningZone();
            }
            else if (activityExecutionTarget is Decoration decoration) {
                decreaseAmount = decoration.GetDecorationAsset().artSelfExpressionDecrease;
                zone = decoration.GetOwningZone();
            }

            if (zone != null) {
                var ownerOrg = zone.GetZoneOwner();
                // The private bonus is added to the asset's amount, e.g. 0.2 plus a 0.1 bonus
                // lowers the need by 0.3.
                if (ownerOrg != null && ownerOrg == organization) {
                    decreaseAmount += (AIAgent.needs[Needs.AgentNeedName.SelfExpression].GetNeedDefinition() as Needs.SelfExpressionNeedNPCDefinition)
                        .privateStructureRestoreBonus.percentage;
                }
            }
            AIAgent.DecreaseNeed(Needs.AgentNeedName.SelfExpression, decreaseAmount);
            npc.MarkObservedArt(activityExecutionTarget);
        }
        AIAgent.ToggleNeed(Needs.AgentNeedName.SelfExpression, true);
        // Time is reset whether or not viewing completed.
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
    
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
