/*
 * Moves an AI agent toward its current fighting target, then has it wait there facing the target.
 * The planner gets an edge only while a fighting target exists. Target selection returns the grid
 * cells around the target. When both agents are heading to fight each other, it instead returns a
 * meetup cell between them and sets the agent's meetup flag. Execution turns the agent toward the
 * target and idles for a random span of game time.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ACMoveToFight : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;

    public ACMoveToFight(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", 
        Debuffs.ActivityLaborCategory.None)
    {
        // The edge built in TryCalculateContext offers this effect to the planner, with weight 10
        // as its cost weight.
        AddStateEffect("Agent_moveToFight", true);
        weight = 10;
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        // No targetable passes this check; every target comes from TryGetValidTargets.
        return false;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.MoveToFight);
    } 

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        // Without a fighting target there is no edge, so the planner cannot choose this activity.
        if (AIAgent.GetFightingTarget() == null) {
            return null;
        }
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, effects: this.stateEffects,
            parentNode: node, preconditions: this.statePreconditions, weight: weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(
        Dictionary<ResourceName, int> targetProduction)
    {
        var target = AIAgent.GetFightingTarget();
        if (target == null) {
            return null;
        }
        // Clearing the flag first means it stays set only when one of the meetup branches below
        // sets it again.
        AIAgent.SetMovingToFightingTargetMeetup(false);

        Vector3Int posInGrid = target.GetPosInGrid();
        // A target sitting in an occupied object is reached at that object's cell. A target with
        // an access point is handled below.
        if (target.occupiedTargetable != null) {
            posInGrid  = target.occupiedTargetable.GetPosInGrid();
        }
        else if (target.GetCurrentAccessPoint() != null) {
            // The mutual case: the target is fighting this agent and is itself pursuing a
            // GMoveToFight goal.
            if (target.GetFightingTarget() == (AIAgent) && target.currentGoal is GMoveToFight) {
                if (target.IsMovingToFightingTargetMeetup()) {
                    // The target has already committed to a meetup, so this agent heads to the
                    // same access point.
                    posInGrid = target.GetCurrentAccessPoint().GetPosInGrid();
                    AIAgent.SetMovingToFightingTargetMeetup(true);
                }
                else {
                    // The target's plan is interrupted so its next plan starts fresh, and this
                    // agent's meetup flag is already set by then.
                    target.InterruptCurrentPlan();
                    AIAgent.SetMovingToFightingTargetMeetup(true);
                    var ownPos = AIAgent.GetPosInGrid();
                    // Only x and y are compared. Example: own (4,2) and target (10,6) give a
                    // meetup of (14,8)/2 = (7,4), with integer division truncating.
                    if (ownPos.x != posInGrid.x || ownPos.y != posInGrid.y) {
                        var meetup = (posInGrid + ownPos)/2;
                        // posInGrid ends as the last cell the search hands to the callback. If
                        // none is handed over, it stays at the target's own cell.
                        GridObjectUtils.SearchWalkablePositionsInCircle(new Vector2Int(meetup.x, meetup.y), (x) => {
                            posInGrid = x;
                            return false;
                        });
                        // A single meetup cell is returned, skipping the neighbour search and
                        // distance sort below.
                        List<IAITargetable> res = new List<IAITargetable>();
                        res.Add(WorldManager.instance.mapData[posInGrid.x, posInGrid.y].locationTargetable);
                        return res;
                    } 
                    // When both agents share x and y, the surrounding cells of the agent's own
                    // position are used instead.
                    posInGrid = ownPos;
                }
            }
            else {
                posInGrid = target.GetCurrentAccessPoint().GetPosInGrid();
            }
        }

        // Each valid neighbouring grid object becomes that cell's location targetable. An empty
        // result becomes null.
        var posList = GridObjectUtils.FilterValidGridObjects(
            new List<IGridObject>(GridObjectUtils.GetSurroundingPositions(posInGrid)), true);

        var result = new List<IAITargetable>();
        foreach (var i in posList) {
            Vector3Int destination = i.GetPosInGrid();
            result.Add(WorldManager.instance.mapData[destination.x, destination.y].locationTargetable);
        }

        if (result.Count == 0) {
            return null;
        }

        return AIActivity.SortTargetsByDistance(result, AIAgent.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        AIAgent.LeaveTargetable();

        var target = AIAgent.GetFightingTarget();
        if (target != null) {
            var type = AIAgent.AIAgentType;
            var agentPos = AIAgent.GetPosInGrid();
            var targetPos = target.GetPosInGrid();
            type.RotateToPositionIdle(agentPos, new List<Vector3Int>{targetPos});
        }

        // The int overload of Random.Range excludes its maximum, so the wait falls short of five
        // minutes.
        targetTime = UnityEngine.Random.Range((int) Constants.TimeInSeconds.oneMinute,
            (int) Constants.TimeInSeconds.fiveMinutes);
        
        // Game-time deltas accumulate each frame until the target time is reached or execution is
        // interrupted.
        while (!executionInterrupted) {
            timePassed += GameManager.instance.GetGameTimeSecondsDelta();
            if (timePassed >= targetTime) {
                break;
            }
            yield return 0;
        }
        ResetTimePassed();
        // Success is reported even when the wait ended by interruption.
        executedSuccessfuly = true;
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
    
    public override void OnNoAccessPointPathFound(IAITargetable target)
    {
        // When no path reaches any access point, the agent abandons combat altogether.
        AIAgent.SetCombatState(AIAgent.CombatState.None);
    }
}
