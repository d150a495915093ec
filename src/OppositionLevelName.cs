/// <summary>
/// Ranks within an opposition, listed from Founder to Supporters, with None = 0 as the default.
/// </summary>
public enum OppositionLevelName
{
    None,
    Founder,
    InnerCircle,
    Conspirators,
    SpecialAgents,
    Propagandists,
    GroupLeaders,
    Activists,
    Collaborators,
    Informants,
    Supporters
}
