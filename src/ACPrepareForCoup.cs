/*
 * Keeps an opposition NPC standing in the public hearing attender zone until the activity is
 * interrupted, turning now and then toward its opposition leader. Planning offers an edge that
 * targets the agent itself, but only once the hearing manager can return an attender zone. Target
 * search then picks random tiles from that same zone to walk to. Execution has no natural end: it
 * loops each frame and reports success only after an interruption breaks the loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ACPrepareForCoup : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable =>
        true; // High priority state effect goal so should not be scaled.

    public override bool ActivityIsPenalisable =>
        false; //If a Npc prepares to stage a coup the action should not be penelized.

    public ACPrepareForCoup(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_gatherForCoup", true, true);
        weight = 5;
    }

    /// <summary>
    /// No structure or object is ever accepted as a target; targets come from the zone tiles
    /// instead.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable) => false;

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.PartakingInRevolution);
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (PublicHearingManager.instance.GetZoneForPublicHearingAttenders() ==
            null) //public hearing manager is most likely not initialized when this is called.
            return null;

        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions,
            node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Zone? zone = PublicHearingManager.instance.GetZoneForPublicHearingAttenders();
        if (zone == null)
            return null;

        List<IAITargetable> positionTargets = ACWalkToRandomZonePosition.GetRandomTargetsFromZoneTiles(zone);
        if (positionTargets.Count > 0)
            return positionTargets;

        return null;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The cast assumes the agent is an ActiveNPC; any other agent type makes the calls below
        // fail.
        ActiveNPC oppositionNPC = (this.AIAgent.AIAgentType as ActiveNPC);

        // Faces the leader once on arrival; a null leader skips the turn.
        ActiveNPC? leader = OppositionManager.instance.GetOppositionLeaderForNPC(oppositionNPC);
        if (leader != null)
            oppositionNPC.RotateToPositionIdle(oppositionNPC.GetPosInGrid(), new List<Vector3Int>
                {
                    leader.GetPosInGrid()
                }
            );

        while (!executionInterrupted)
        {
            float gameDeltaTime = GameManager.instance.GetGameTimeSecondsDelta();

            ActiveNPC? leader2 = OppositionManager.instance.GetOppositionLeaderForNPC(oppositionNPC);
            // Turns a per-second chance into a per-frame one that does not depend on frame length:
            // a delta of 1 game second gives about 0.00028, and a delta of 10 seconds gives about
            // 0.0028.
            float chanceForSmallLook = (1 - Mathf.Pow(0.99972224f, gameDeltaTime));
            if (leader2 != null && MathUtils.RollChance(chanceForSmallLook))
            {
                oppositionNPC.RotateToPositionIdle(oppositionNPC.GetPosInGrid(), new List<Vector3Int>
                    {
                        leader2.GetPosInGrid()
                    }
                );
            }

            yield return null;
        }

        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target) => null;
}
