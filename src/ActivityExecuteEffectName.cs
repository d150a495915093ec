/// <summary>
/// State effects written by executing an activity; the name (ToString) is the GOAP state key that
/// the matching goal asks for, optionally followed by a suffix such as the skill name.
/// </summary>
public enum ActivityExecuteEffectName
{
    NPC_huntAnimal,
    NPC_huntMarkedAnimal,
    NPC_holdSundayService,
    NPC_learnSkill,
}
