/// <summary>
/// Has demesne labourers store animal corpses at base priority. Agents flagged by
/// IsNonLabourerOfDemesne get -1, and so does an agent whose current goal is GPrepareAnimalCarcass,
/// so this goal never competes with a carcass preparation that is under way.
/// </summary>
public class GStoreAnimalCorpse : AIGoal
{
    public GStoreAnimalCorpse(ActiveOrganization activeOrganization) : base(null, activeOrganization)
    {
        goalName = "GStoreAnimalCorpse";
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.ClearTrash);
        priorityLayer = AIGoalPriorityLayer.Standard;
        AddGoalState("NPC_storeAnimalCorpse", true, true);
    }

    public override void BeginExecution()
    {
    }

    public override void EndExecution()
    {
    }

    public override float CalculatePriority(AIAgent aiAgent)
    {
        if ((aiAgent.AIAgentType as ActiveNPC).worldNPC.IsNonLabourerOfDemesne())
        {
            return -1f;
        }
        if (aiAgent.currentGoal is GPrepareAnimalCarcass)
        {
            return -1f;
        }
        return AIGoalPriorities.basePriorities[goalName];
    }
}
