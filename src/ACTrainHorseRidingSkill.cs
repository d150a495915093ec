/*
 * Trains horse riding while mounted. Planning always yields an edge with no target. The target is
 * a random nearby position outside the organization's stables zones. Execution rides for a random
 * 300 to 400 game seconds or until interrupted. It then adds horse-riding progress equal to
 * elapsed time plus an estimated walk time, divided by a maximum training time shortened by
 * generals in the work group.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ACTrainHorseRidingSkill : AIActivity
{
    /// <summary>
    /// Passed by ref to GetValidTargetsAroundArea, so it carries over between target searches; it
    /// starts at (0, 0, 100).
    /// </summary>
    protected Vector3Int lastPos;

    public override bool ActivityIsNotDifficultyScalable => true;

    public ACTrainHorseRidingSkill(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipments) : base(aiAgent, sfxData, bonusEquipments, "", Debuffs.ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_trainHorseRidingSkill", true);
        // Planning needs the agent to already be mounted.
        AddStatePrecondition("Agent_isMounted", true);
        weight = 4;
        lastPos = new Vector3Int(0, 0, 100);
    }

    protected override bool ValidateTargetable(IAITargetable targetable)
    {
        return false;
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        return new GOAPPlanner.GOAPEdge(this, this.AIAgent, null, null, this.stateEffects, this.statePreconditions, node, this.weight);
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        List<IAITargetable> validTargets = new List<IAITargetable>();

        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        List<Zone> npcZones = npc.GetActiveOrganization().GetOwnedZones();
        // Every zone with stables behavior owned by the organization is excluded from the random
        // positions.
        HashSet<Zone> excludeZones = new HashSet<Zone>();
        foreach (Zone zone in npcZones)
        {
            if (zone.GetZoneBehaviour() is ZoneBehaviors.StablesBehavior)
            {
                excludeZones.Add(zone);
            }
        }
        validTargets.AddRange(ACWalkToRandomPosition.GetValidTargetsAroundArea(this.AIAgent.GetPosInGrid(), this.AIAgent, ref lastPos, excludeZones, true, false, true));
        // No candidate positions yields null rather than an empty list.
        if (validTargets.Count == 0)
        {
            return null;
        }
        return validTargets;
    }

    /// <summary>
    /// Each of the two checks removes 40 hours: up to 80 when the work group has a General and a
    /// war-veteran general.
    /// </summary>
    int GetHourReductionByGeneral(ActiveNPC npc)
    {
        bool hasGeneralOrLower = npc.GetAssignedWorkGroup().HasImportantPerson(ImportantPersonType.General);
        bool hasVeteranGeneral = npc.GetAssignedWorkGroup().HasGeneralWithWarVeteran();

        int generalOrLowerReduction = hasGeneralOrLower ? 40 : 0;
        int veteranGeneralReduction = hasVeteranGeneral ? 40 : 0;
        return generalOrLowerReduction + veteranGeneralReduction;
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        // The ride lasts a random 300 to 400 game seconds unless interrupted first.
        targetTime = UnityEngine.Random.Range(300f, 400f);
        
        while (!executionInterrupted)
        {
            timePassed += GameManager.instance.GetGameTimeSecondsDelta();
            if (timePassed >= targetTime)
            {
                break;
            }
            yield return 0;
        }

        ActiveNPC npc = this.AIAgent.AIAgentType as ActiveNPC;
        if (!executionInterrupted)
        {
            executedSuccessfuly = true;
        }

        // Walk time estimate is realTimeMultiplier times 70% of the random-walk radius, divided by
        // movement speed over the fixed timestep.
        float timeToWalk = WorldTime.realTimeMultiplier * (WorldManager.instance.randomWalkListOfCircleRadius * 0.7f)
        / (GameManager.instance.gameSettings.standardMovementSpeed / Time.fixedDeltaTime);
        int reduction = GetHourReductionByGeneral(npc);
        // With no reduction the maximum is 240 hours, or 864000 seconds; with both reductions it
        // is 160 hours, or 576000 seconds. For example, 350 s ridden plus 50 s walked adds 400 /
        // 864000, about 0.00046. Progress is added even after an interruption.
        int maximumTargetTime = (240 - reduction) * 60 * 60;
        npc.worldNPC.AddSkillProgressValue(Skills.SkillName.HorseRiding, (timePassed + timeToWalk) / maximumTargetTime);
        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return false;
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target)
    {
        return null;
    }

    /// <summary>
    /// Uses the animal pathfinding pattern that does not pass through doors.
    /// </summary>
    public override PathfindingPattern PathfindingPattern => PathfindingPattern.NoPassDoorsAnimal;
}
