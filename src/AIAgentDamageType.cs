/// <summary>
/// What dealt an agent's last damage, so its death can be told apart (hunger, cold, a fight, an
/// execution, ...). Saved as its int value; Invalid is zero so an agent that took no damage has none.
/// </summary>
public enum AIAgentDamageType
{
    Invalid = 0,
    Fight,
    Hunger,
    Hypothermia,
    Hyperthermia,
    Execution,
    War,
    OldAge,
    Murder,
    Assassination,
    Sickness,
    Butcher,
}
