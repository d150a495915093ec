/// <summary>
/// Cow taming goal: both constructors run Init, which sets the goal name, the NPC_tamedCow state
/// and the animal kind.
/// </summary>
public class GTameCow : AITamingGoal
{
    public GTameCow() : base(null)
    {
        Init();
    }

    public GTameCow(Zone zone) : base(zone)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GTameCow";
        AddGoalState("NPC_tamedCow", true, true);
        animalName = AnimalName.Cow;
    }
}
