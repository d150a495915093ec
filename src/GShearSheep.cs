/*
 * Cooperative goal for shearing sheep that can be built with or without a zone; both constructors
 * call Init, so their setup is identical. NPCs get the base priority unless they are excluded as
 * non-stablehands of the demesne, and pairs earn this goal's fixed partner bonus.
 */
using UnityEngine;


public class GShearSheep : AICooperativeGoal
{
    public GShearSheep() : base(null)
    {
        Init();
    }

    public GShearSheep(Zone zone) : base(zone)
    {
        Init();
    }
    
    void Init()
    {
        goalName = "GShearSheep";

        speechBubbleIcon = EconomyManager.instance.GetResourceIcon(ResourceName.Wool);

        priorityLayer = AIGoalPriorityLayer.Standard;

        AddGoalState("NPC_SheepSheared", true, true);
    }

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveNPC npc = aiAgent.AIAgentType as ActiveNPC;
        if (npc != null)
        {
            if (npc.worldNPC.IsNonStablehandOfDemesne())
                return -1;

            return AIGoalPriorities.basePriorities["GShearSheep"];
        }
        // Non-NPC agents get 0 here rather than the -1 given to excluded NPCs.
        return 0;
    }

    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses["GShearSheep"];
    }
}
