/*
 * Goal that makes an animal mate once its procreate need passes a threshold of its own, ranked in
 * the Emergency layer. The static helper blends two percentages from the animal's need definition
 * using the animal's own random value. The personal priority check compares the current need
 * against that result and skips animals that are already fertilised. A partner adds a fixed bonus
 * looked up by goal name.
 */
using UnityEngine;

public class GAnimalProcreate : AICooperativeGoal
{
    public GAnimalProcreate() : base(null, null)
    {
        goalName = "GAnimalProcreate";
        
        AddGoalState("Animal_IJustHadSex");
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HaveSex);

        priorityLayer = AIGoalPriorityLayer.Emergency;
    }
    
    /// <summary>
    /// Mathf.Lerp clamps the random value to 0..1, so the result always lies between the two
    /// thresholds. For example, thresholds 0.5 and 0.8 with a random value of 0.25 give 0.575.
    /// </summary>
    public static float GetProcreationNeedThreshold(AIAgent aiAgent)
    {
        ActiveAnimal animal = (ActiveAnimal)aiAgent.AIAgentType;
        Needs.ProcreateNeedAnimalDefinition needDef = (Needs.ProcreateNeedAnimalDefinition)aiAgent.needs[Needs.AgentNeedName.Procreate].GetNeedDefinition();
        return Mathf.Lerp(needDef.procreationHaveSexMinThreshold.percentage,
            needDef.procreationHaveSexThreshold.percentage, animal.GetProcreationThresholdRandomVal());
    }
    
    protected override float CalculatePriorityPersonal(AIAgent aiAgent)
    {
        ActiveAnimal animal = (ActiveAnimal)aiAgent.AIAgentType;
        
        if (aiAgent.needs[Needs.AgentNeedName.Procreate].GetValue() > GetProcreationNeedThreshold(aiAgent)
            && !animal.isFertalized)
        {
            return AIGoalPriorities.basePriorities["GAnimalProcreate"];
        }
        
        return -1;
    }
    
    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }
    
    protected override float CalculatePartnerBonus(AIAgent aiAgentUs, AIAgent aiAgentThem)
    {
        return AIGoalPriorities.partnerBonuses[goalName];
    }
}
