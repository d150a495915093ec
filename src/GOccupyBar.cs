/// <summary>
/// Abstract base for bar goals: it sets the NPC_occupyBar state, the inn icon and a TimeBased bonus
/// for every subclass. Each subclass sets its own name and layer.
/// </summary>
public abstract class GOccupyBar : AIGoal {
    public override CurrentGoalBonusUsage currentGoalBonusUsage { get; } = CurrentGoalBonusUsage.TimeBased;
    public GOccupyBar(Zone parent) : base(parent, null) {
        AddGoalState("NPC_occupyBar", true);

        speechBubbleIcon = NPCManager.instance.GetSpeechBubbleIcon(SpeechBubbleIconName.HandleInn);
    }
}
