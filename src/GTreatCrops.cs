/// <summary>
/// Zone goal for treating crops that always returns the fixed GTreatCrops priority. Its goalName is
/// G_TreatCrops, so the lookup does not go through goalName.
/// </summary>
public class GTreatCrops : AIGoal
{
    public GTreatCrops(Zone zone) : base(zone, null)
    {
        goalName = "G_TreatCrops";
        AddGoalState("NPC_treatCrops", true, true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.TreatCrops);
        priorityLayer = AIGoalPriorityLayer.Standard;
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        return AIGoalPriorities.basePriorities["GTreatCrops"];
    }
}
