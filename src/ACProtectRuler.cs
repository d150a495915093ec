/*
 * Sends an NPC that should defend during an uprising to stand near the current ruler for a random
 * stretch of game time. Planning needs both the opposition manager's approval and an active ruler.
 * Target search picks walk positions around the ruler's grid position. Execution then counts game
 * time until the random limit is reached or an interruption occurs.
 */
using System.Collections;
using System.Collections.Generic;
using static Logger;
using UnityEngine;

public class ACProtectRuler : AIActivity
{
    public override bool ActivityIsNotDifficultyScalable => true;//protecting the leader is very important and should not have its weight changed.

    public ACProtectRuler(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments)
        : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_participateInUprising", true, true);
    }

    protected override bool ValidateTargetable(IAITargetable targetable) => false;

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Guarding);
    }

    protected override GOAPPlanner.GOAPEdge? TryCalculateContext(GOAPPlanner.GOAPNode node)
    {

        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;

        if (!OppositionManager.instance.ShouldParticipateInUprisingInDefence(npc))
            return null;

        // Find rulers
        ActiveNPC? ruler = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler);
        if (ruler != null)
        {
            return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, stateEffects, statePreconditions,
                node, weight);
        }

        return null;
    }

    protected override List<IAITargetable>? TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        Vector3Int posInGrid = this.AIAgent.GetPosInGrid();
        ActiveNPC? ruler = ImportantPersonManager.instance.GetActiveImportantPerson(ImportantPersonType.Ruler);
        // The ruler checked during planning may be gone by now; then there is nothing to guard.
        if (ruler == null)
            return null;
        List<IAITargetable> walkTargets = ACWalkToRandomPosition
            .GetValidTargetsAroundArea(ruler.GetPosInGrid(), this.AIAgent, ref posInGrid, new HashSet<Zone>(), false);

        if (walkTargets.Count == 0)
            return null;

        return walkTargets;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        float timePassed = 0;
        // Between 3000 and 4000 game seconds, counted below with the game-time delta rather than
        // in frames.
        float targetTime = UnityEngine.Random.Range(3000f, 4000f);

        while (!executionInterrupted)
        {
            timePassed += GameManager.instance.GetGameTimeSecondsDelta();
            // Reaching the limit is the only path to success; an interruption ends the loop with
            // executedSuccessfuly left unchanged.
            if (timePassed >= targetTime)
            {
                executedSuccessfuly = true;
                break;
            }

            // Yields so each check happens once per frame.
            yield return 0;
        }
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target) => null;
}
