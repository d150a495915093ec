/// <summary>
/// Kinds of context a notification can carry, such as a resource, regiment, criminal act,
/// organization, NPC or reputation change.
/// </summary>
public enum NotificationContextTypeName
{
    Default,
    Resource,
    ResourceCategory,
    Regiment,
    CriminalAct,
    Favor,
    ResourceDeliveryFamily,
    ResourceDeliveryRoyals,
    DeathType,
    ActiveOrganization,
    WorldOrganization,
    ActiveNPC,
    Targetable,
    RoyalReputationInfluenced,
    ReputatioWithFamilyChanged,
    NobleHosting,
    ResourceAmountCollection,    
}
