using UnityEngine;

public enum PublicHearingEncounterType
{
    Undefined, Organization = 1, Personal = 2,
}

/// <summary>
/// EXPORTED TO DB! STRING VALUE IS LOCALIZED; NUMBER MUST STAY SAME
/// </summary>
public enum PublicHearingEncounterName
{
    /// <summary> Placeholder in descending order! Only used when determining Equations. By that time, it cannot be taken, so the game will not tell you - but you must find out by yourself</summary>
    Undefined                           = 0,

    /// <summary>
    /// Each name is its own bit, so encounters can be combined into one mask; the number stays
    /// fixed even if the localized string changes.
    /// </summary>
    HungryPeople                        = 1,   SupplyIssue              = 2,          MilitarySorrow              = 4,
    DeeplyInLove                        = 8,   IndependenceCalls        = 16,         PovertyIsCruelty            = 32,
    GreedIsNeed                         = 64,  TaxMeGently              = 128,        WeightlessWage              = 256,
    AtYourService                       = 512, MyLifeForYourGlory       = 1024,       EnemyOfYourFriendIsYourEnemy= 2048,
    InFaithWeTrust                      = 4096,WealthForTheHungry       = 8192,       TimeToMoveOn                = 16384,
    NoPlaceToHide                       = 32768,PleadForMercy             = 65536,      NoPlaceAmongUs              = 131072,
    SocialJustice                       = 262144,RejoiceTogether            = 524288,     InServiceOfLove             = 1048576,
    /// <summary>
    /// CoupDetat is 1 &lt;&lt; 22, and the next value would need 8388608 to stay a single bit.
    /// </summary>
    TooSlowToAct                        = 2097152,CoupDetat                 = 4194304
}
