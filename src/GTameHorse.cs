/// <summary>
/// Horse taming goal: both constructors run Init, which sets the goal name, the NPC_tamedHorse
/// state and the animal kind.
/// </summary>
public class GTameHorse : AITamingGoal
{
    public GTameHorse() : base(null)
    {
        Init();
    }

    public GTameHorse(Zone zone = null) : base(zone)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GTameHorse";
        AddGoalState("NPC_tamedHorse", true, true);
        animalName = AnimalName.Horse;
    }
}
