/// <summary>
/// Sheep taming goal: both constructors run Init, which sets the goal name, the NPC_tamedSheep
/// state and the animal kind.
/// </summary>
public class GTameSheep : AITamingGoal
{
    public GTameSheep() : base(null)
    {
        Init();
    }

    public GTameSheep(Zone zone = null) : base(zone)
    {
        Init();
    }

    private void Init()
    {
        goalName = "GTameSheep";
        AddGoalState("NPC_tamedSheep", true, true);
        animalName = AnimalName.Sheep;
    }
}
