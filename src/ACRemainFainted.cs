/*
 * Keeps a fainted agent where it lies until it wakes. Planning always yields an edge for
 * "NPC_remainFainted", and the only target is the tile the agent stands on. Execution turns the
 * sleep need off, then lowers it once per frame while the agent stays fainted and the activity is
 * not interrupted. After that it turns the need back on, reports success and clears the combat
 * state.
 */
using System.Collections.Generic;

public class ACRemainFainted : AIActivity
{
    public override bool ActivityIsPenalisable { get => false; }
    public override bool ActivityIsNotDifficultyScalable { get => true; }

    public ACRemainFainted(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments)
    {
        AddStateEffect("NPC_remainFainted", true, true);
        weight = 4;
    }

    /// <summary>
    /// Every targetable is rejected here; the agent's current tile from TryGetValidTargets is the
    /// only target.
    /// </summary>
    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, AIAgent, null, null, stateEffects, statePreconditions, node, weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        UnityEngine.Vector3Int pos = AIAgent.GetPosInGrid();
        List<IAITargetable> validTargetables = new List<IAITargetable>();
        validTargetables.Add(WorldManager.instance.mapData[pos.x, pos.y].locationTargetable);
        return validTargetables;
    }

    protected override System.Collections.IEnumerator ExecuteActivitySteps()
    {
        AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, false);
        while (AIAgent.isFainted && !executionInterrupted)
        {
            yield return null;
            // Each frame the need drops by the elapsed game seconds divided by the sleep
            // definition's mood buffer regen minutes, and for an ActiveNPC it is further divided
            // by 1.5. For example, with a 60-minute regen and a 3-second delta, another agent
            // drops by 0.05 and an NPC by about 0.033.
            if (AIAgent.AIAgentType is ActiveNPC)
            {
                float increase = 1 / (float)(AIAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition() as Needs.SleepNeedAgentDefinition).moodBufferRegenTime.durationMinutes;
                AIAgent.needs[Needs.AgentNeedName.Sleep].DecreaseNeed(increase * GameManager.instance.GetGameTimeSecondsDelta() / 1.5f);
            }
            else
            {
                AIAgent.needs[Needs.AgentNeedName.Sleep].DecreaseNeed(GameManager.instance.GetGameTimeSecondsDelta() / (AIAgent.needs[Needs.AgentNeedName.Sleep].GetNeedDefinition() as Needs.SleepNeedAgentDefinition).moodBufferRegenTime.durationMinutes);
            }
        }
        // These steps run after waking and also after an interruption, so the need is always
        // turned back on and success is reported in both cases.
        AIAgent.ToggleNeed(Needs.AgentNeedName.Sleep, true);
        executedSuccessfuly = true;

        AIAgent.SetCombatState(AIAgent.CombatState.None);
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }
    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }
}
