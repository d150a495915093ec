/*
 * Shared base for feeder-filling activities. Resources are consumed from the agent and produced
 * into another target under the Condition option. The constructor adds the NPC_feederFilled state
 * effect, sets weight 2 and takes the base execution time from the game settings' resource
 * transaction time. The agent's remaining production is reported as the execution cost. Subclasses
 * supply target validation, planning and execution.
 */
using System.Collections.Generic;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.Video;
using Debuffs;
using static GOAPPlanner;
using StructureBehavior;
using static StructureBehavior.FeederBehavior;
using Resource = Resource;

public abstract class ACFillFeeder : AIActivity
{
    public override ResourceFlowTargetType ProductionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Other;
        }
    }

    public override ResourceFlowTargetType ConsumptionResourceFlowTargetType
    {
        get
        {
            return ResourceFlowTargetType.Agent;
        }
    }

    public override AIActivity.ResourceConsumeOption ActivityResourceConsumeOption
    {
        get
        {
            return AIActivity.ResourceConsumeOption.Condition;
        }
    }

    public ACFillFeeder(AIAgent aiAgent, ActivitySFXData sfxData, List<EquipmentName> bonusEquipment, string nameSuffix) : base(aiAgent, sfxData, bonusEquipment, nameSuffix, ActivityLaborCategory.None)
    {
        AddStateEffect("NPC_feederFilled", true, true);
        weight = 2;
        requiresProfession = false;
        // Subclasses pass this value through CalculateTargetTime before waiting.
        baseExecutionTime = GameManager.instance.gameSettings.resourceTransactionBaseTime;
    }

    public override string GetActivityGerund()
    {
        return LocalizationManager.GetActivityGerund("ACFillFeeder");
    }

    public override List<ResourceCostTuple>? GetExecutionCost(IAITargetable target)
    {
        return AIAgent.GetRemainingProduction();
    }

    public override bool IsReservingAccessPoints(IAITargetable target)
    {
        return true;
    }
}
