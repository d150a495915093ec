/// <summary>
/// Abstract base for bar-refill goals that sets the shared NPC_refillBar state and inn icon;
/// subclasses set name, layer and priority.
/// </summary>
public abstract class GRefillBar : AIGoal
{
    public GRefillBar(Zone parent) : base(parent, null)
    {
        AddGoalState("NPC_refillBar", true);
        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HandleInn);
    }
}
