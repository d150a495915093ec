/*
 * Shared rules for NPCs sitting on chairs to regain comfort, with two concrete activities built on
 * them. ValidateChair admits chairs that are not for prisoners, thrones only for rulers, and inn
 * chairs only for non-noble NPCs. GetPrimaryAndSecondaryChairsToSitOn splits candidate chairs into
 * primary and secondary lists in different ways for jailed NPCs, members of the ruling
 * organization and everyone else. ACSitOnFurniture uses both lists, primary first, while
 * ACSitOnFurnitureInPublicCelebration keeps only chairs in the selected celebration zone. Both
 * share one execution: the NPC occupies the chair for up to the target time while comfort is
 * lowered each frame.
 */
using Needs;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class SitOnFurnitureActivity : AIActivity
{
    public override ResourceConsumeOption ActivityResourceConsumeOption => ResourceConsumeOption.Condition;
    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType => ResourceFlowTargetType.Agent;
    public override ResourceFlowTargetType ProductionResourceFlowTargetType => ResourceFlowTargetType.Agent;

    public override bool ActivityIsNotDifficultyScalable => true;

    public SitOnFurnitureActivity(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        weight = 3;
        // 3600 seconds, scaled by CalculateTargetTime when executed.
        baseExecutionTime = 60 * 60f;
    }

    public static bool ValidateChair(IAITargetable targetable, AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        Structure structure = targetable as Structure;

        if (structure != null)
        {
            var structBehavior = structure.GetStructureBehavior() as StructureBehavior.ChairBehavior;
            if (structBehavior != null)
            {
                bool forPrisonersOnly = structBehavior.IsForPrison();

                if (!forPrisonersOnly) //only pick chairs that are not for Prisoners during rest activities
                {
                    bool isThrone = structBehavior.IsThrone();

                    if (!isThrone || npc.baseNPC.GetImportantPersonType() == ImportantPersonType.Ruler)
                    {
                        bool isNoble = npc.baseNPC.IsNobleClass();
                        bool isInn = structure.GetOwningZone().GetZoneBehaviour() is ZoneBehaviors.InnBehavior;
                        // Example: a noble and a chair in an inn zone give false, a commoner gives
                        // true, and a chair outside any inn gives true.
                        return !isInn || (isInn && !isNoble);
                    }
                }
            }
        }

        return false;
    }

    protected override bool ValidateTargetable(IAITargetable targetable) => ValidateChair(targetable, AIAgent);

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetDisplayName(GenericActivityGerund.Relaxing);
    }

    public override List<ResourceCostTuple> GetExecutionCost(IAITargetable target) => null;

    // determine if some chairs are primary for NPC. e.g. the NPC likes to sit at the firepit, so that's the primary chair. else, they can sit anywhere with a chair.
    // if NPC has a goal to relax at a specific chair (this is because they can't relax at civilian anywhere), then that becomes the primary
    public static void GetPrimaryAndSecondaryChairsToSitOn(ActiveNPC npc, List<IAITargetable> chairTargets, out List<IAITargetable> chairPrimaryTargets, out List<IAITargetable> chairSecondaryTargets)
    {
        ActiveOrganization org = npc.GetActiveOrganization();
        chairPrimaryTargets = new List<IAITargetable>();
        chairSecondaryTargets = new List<IAITargetable>();

        // A jailed NPC gets only its assigned bench, and nothing from chairTargets.
        if (npc.IsInJail())
        {
            if (npc.HasJailBench())
            {
                chairPrimaryTargets.Add(npc.GetAssignedJailBench().GetStructure());
            }
            //else we just return empty list cause they won't be getting this goal anyway
        }
        else if (org.IsRulingOrganization())
        {
            WorkGroupCategory workGroupCategory = npc.baseNPC.GetWorkGroupCategory();

            foreach (var target in chairTargets)
            {
                ZoneAsset targetZoneAsset = (target as Structure).GetOwningZone()?.GetZoneAsset();

                // Primary: a restricted zone whose primary mask shares a bit with the NPC's work
                // group category. Secondary: a chair with no zone, a chair in a free-entry zone,
                // or a chair whose zone's secondary mask shares a bit with that category. Any
                // other chair is left out.
                if (targetZoneAsset != null && !targetZoneAsset.CanEnterFreely() && (targetZoneAsset.demesneWorkGroupCategoryChairPrimaryMask & workGroupCategory) != 0)
                {
                    chairPrimaryTargets.Add(target);
                }
                else if (targetZoneAsset == null || targetZoneAsset.CanEnterFreely() || (targetZoneAsset.demesneWorkGroupCategoryChairSecondaryMask & workGroupCategory) != 0)
                {
                    chairSecondaryTargets.Add(target);
                }
                //else we won't add it as target for this npc, they can't use it
            }
        }
        else
        {
            // Outside jail and the ruling organization every candidate is primary; this assigns
            // the caller's own list, which is why ACSitOnFurniture passes a copy.
            chairPrimaryTargets = chairTargets;
        }

        // Both lists are sorted by distance from the NPC's grid position.
        chairPrimaryTargets = SortTargetsByDistance(chairPrimaryTargets, npc.GetPosInGrid());
        chairSecondaryTargets = SortTargetsByDistance(chairSecondaryTargets, npc.GetPosInGrid());
    }

    protected override IEnumerator ExecuteActivitySteps()
    {
        AIAgent.OccupyTargetable(activityExecutionTarget, true);

        executedSuccessfuly = true;

        float targetTime = CalculateTargetTime(baseExecutionTime);

        // Comfort is switched off while sitting and on again afterwards; the decrease below is
        // applied directly instead.
        AIAgent.ToggleNeed(AgentNeedName.Comfort, false);
        while (!executionInterrupted && timePassed < targetTime)
        {
            timePassed += GameManager.instance.GetGameTimeSecondsDelta();

            // Per-frame decrease is delta / regen minutes / 60. Example: a regen time of 30
            // minutes and 1 game second of delta give 1/1800, so 1800 game seconds add up to 1.0.
            AIAgent.DecreaseNeed(AgentNeedName.Comfort, (GameManager.instance.GetGameTimeSecondsDelta() * (1f / (AIAgent.needs[AgentNeedName.Comfort].GetNeedDefinition() as AgentNeedWithRegenDefinition).moodBufferRegenTime.durationMinutes)) / 60);

            yield return null;
        }

        // Success is set whether the loop ended by time or by interruption.
        executedSuccessfuly = true;
        AIAgent.ToggleNeed(AgentNeedName.Comfort, true);

        ResetTimePassed();
    }

    public override bool IsReservingAccessPoints(IAITargetable target) => false;

    public override void OnNoAccessPointPathFound(IAITargetable target)
    {
        ActiveNPC npc = (AIAgent.AIAgentType as ActiveNPC);
        // A jailed NPC that cannot find a path to its assigned bench is flagged for relocation;
        // the base handling still runs afterwards.
        if (npc.IsInJail() && target == npc.GetAssignedJailBench())
        {
            npc.MarkRequireRelocationToJailBench();
        }

        base.OnNoAccessPointPathFound(target);
    }
}

public class ACSitOnFurniture : SitOnFurnitureActivity
{
    public ACSitOnFurniture(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_reduceDiscomfort", false);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        ActiveNPC npc = AIAgent.AIAgentType as ActiveNPC;

        // Jailed NPCs need an assigned bench; other NPCs need at least one chair target.
        if (npc.IsInJail())
        {
            if (npc.GetAssignedJailBench() == null)
                return null;
        }
        else if (activityTargets.Count == 0)
            return null;

        return new GOAPPlanner.GOAPEdge(
                this, AIAgent, null, null, stateEffects, statePreconditions,
                node, weight,
                null, null, null, null, null
            );
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        // Works on a copy of activityTargets; primary chairs come before secondary ones in the
        // result.
        GetPrimaryAndSecondaryChairsToSitOn(AIAgent.AIAgentType as ActiveNPC, new List<IAITargetable>(activityTargets), out List<IAITargetable> primary, out List<IAITargetable> secondary);

        List<IAITargetable> final = new List<IAITargetable>();
        final.AddRange(primary);
        final.AddRange(secondary);

        if (final.Count == 0) return null;
        return final;
    }
}

public class ACSitOnFurnitureInPublicCelebration : SitOnFurnitureActivity
{
    public ACSitOnFurnitureInPublicCelebration(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment) : base(aiAgent, sfxData, bonusEquipment)
    {
        AddStateEffect("NPC_reduceDiscomfortPublicCelebration", false);
    }

    protected override GOAPPlanner.GOAPEdge TryCalculateContext(GOAPPlanner.GOAPNode node)
    {
        if (activityTargets.Count == 0)
            return null;

        Zone celebZone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        if (celebZone == null) return null;

        // One chair in the selected celebration zone is enough for an edge.
        foreach (IAITargetable target in activityTargets)
        {
            Zone zone = (target as Structure).GetOwningZone();
            if (zone == celebZone)
            {
                return new GOAPPlanner.GOAPEdge(
                        this, AIAgent, null, null, stateEffects, statePreconditions,
                        node, weight,
                        null, null, null, null, null
                    );
            }
        }

        return null;
    }

    protected override List<IAITargetable> TryGetValidTargets(Dictionary<ResourceName, int> targetProduction)
    {
        if (activityTargets.Count == 0)
            return null;

        Zone celebZone = PublicCelebrationManager.instance.GetSelectedCelebrationZone();
        if (celebZone == null) return null;

        List<IAITargetable> tgs = new List<IAITargetable>();
        foreach (IAITargetable target in activityTargets)
        {
            Zone zone = (target as Structure).GetOwningZone();
            if (zone == celebZone)
            {
                tgs.Add(target);
            }
        }

        if (tgs.Count == 0) return null;

        // Keeps only chairs in the celebration zone, sorted by distance from the agent.
        return SortTargetsByDistance(tgs, AIAgent.GetPosInGrid());
    }
}
