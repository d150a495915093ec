using UnityEngine;

/// <summary>
/// Keep this separate from Interactions, this is for basic ranking
/// </summary>
public enum ImportantPersonType
{
    /// <summary>
    /// Undefined is zero, so a role not yet set reads as Undefined.
    /// </summary>
    Undefined,
    Ruler, //rules high Council
    Bishop, //rules the religion
    Minister, //second in charge
    General, //rules the army
    Executioner, //Bloodbath if they get to much power (killing everyone), if highly unfavored, will be killed also
    MasterOfAffairs, //Rules the intelligence, if low favor, will kill commoners where they don't seem needed
    MasterOfCoin, //rules the capitol; high power leads to a lot of coin. low power and they will steal
    MasterOfLaw, //Rules the justice system; high power will lead to a gentle rule (only high chances to pardon, etc.) low power will lead to high sentences and factual execution (no matter chances)
    Marshal, //rules the construction;
    IntelligenceOfficer, //rules the infiltration; they send missions to people from other religions, and can convert them
    /// <summary>
    /// RulerPartner has no matching promote action in PopulationBookPersonAction.
    /// </summary>
    RulerPartner,
}
