/// <summary>
/// Pig taming goal: both constructors run Init, which sets the goal name, the NPC_tamedPig state
/// and the animal kind.
/// </summary>
public class GTamePig : AITamingGoal
{
    public GTamePig() : base(null)
    {
        Init();
    }

    public GTamePig(Zone zone) : base(zone)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GTamePig";
        AddGoalState("NPC_tamedPig", true, true);
        animalName = AnimalName.Pig;
    }
}
