/// <summary>
/// Subpages of the population book, from Undefined at zero to Quests at nine.
/// </summary>
public enum UIPopulationBookSubTypeType
{
    Undefined,
    Personality,
    FamilyTree,
    IntelligenceReports,
    Equipment,
    Sentencing,
    Propaganda,
    TaxEvasion,
    PublicCelebration,
    Quests
}
