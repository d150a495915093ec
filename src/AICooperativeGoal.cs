using UnityEngine;

/// <summary>
/// Priority is sealed so every cooperative goal runs the same self-check first; subclasses give
/// their own priority through CalculatePriorityPersonal.
/// </summary>
public abstract class AICooperativeGoal : AIGoal
{
    public AICooperativeGoal(Zone zone = null, ActiveOrganization activeOrganization = null) : base(zone, activeOrganization) { }

    public sealed override float CalculatePriority(AIAgent aiAgent)
    {
        // While this goal is running and the agent has neither reserved a partner nor been
        // reserved by one, the cooperation has ended, so -1 stops it from being chosen again.
        if (aiAgent.currentGoal == this)
        {
            // in case of manual reservation by plans, we have to set this.AIAgent = AIAgent where this is the plan's partnered activity
            // --> plan activities do not have to calculate plan activity target in goals
            if (aiAgent.reservedByPartner == null && aiAgent.reservedPartner == null)
            {
                return -1;
            }
        }

        return CalculatePriorityPersonal(aiAgent);
    }

    public float CalculatePartnerBonusIfExist(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        if (aiAgentThem != null)
        {
            // The bonus is skipped for the agent that reserved us, unless that agent is already
            // running this same goal type, so an initiator's own reservation is not counted as a
            // bonus.
            if (aiAgentThem != aiAgentUs.reservedByPartner || (aiAgentThem.currentGoal != null && aiAgentThem.currentGoal.GetType() == this.GetType()))
            {
                return CalculatePartnerBonus(aiAgentUs, aiAgentThem);
            }
        }
        return 0;
    }

    protected abstract float CalculatePriorityPersonal(AIAgent aiAgent);

    // specific to cooperative goals, as they are also called by other agents
    protected abstract float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem);
}
