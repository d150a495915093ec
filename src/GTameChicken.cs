/// <summary>
/// Chicken taming goal: both constructors run Init, which sets the goal name, the NPC_tamedChicken
/// state and the animal kind.
/// </summary>
public class GTameChicken : AITamingGoal
{
    public GTameChicken() : base(null)
    {
        Init();
    }

    public GTameChicken(Zone zone) : base(zone)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GTameChicken";
        AddGoalState("NPC_tamedChicken", true, true);
        animalName = AnimalName.Chicken;
    }
}
