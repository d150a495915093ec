/// <summary>
/// Base for construction goals tied to an organization and a zone, with the construct speech icon
/// and Standard priority. It always allows reservation and returns true for
/// TryForbidStoreAwayAfterCompletionOnSameGoalType; its begin and end hooks do nothing.
/// </summary>
public abstract class GBuildBlueprint : AIGoal
{
    public override bool TryForbidStoreAwayAfterCompletionOnSameGoalType
    {
        get
        {
            return true;
        }
    }

    public GBuildBlueprint(ActiveOrganization activeOrganization, Zone zone) : base(zone, activeOrganization)
    {
        this.speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.Construct);
        this.priorityLayer = AIGoalPriorityLayer.Standard;
    }

    //BEGIN---------------------------------

    public override void BeginExecution()
    {

    }

    public override void EndExecution()
    {

    }

    //RESERVATIONS ---------------------------

    public override bool CanReserve(AIAgent aiAgent)
    {
        return true;
    }
}
