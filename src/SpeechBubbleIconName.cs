/// <summary>
/// Names the icons a speech bubble can show, numbered in declaration order from Sleeping at zero;
/// there is no Undefined member, so an unassigned field reads as Sleeping.
/// </summary>
public enum SpeechBubbleIconName
{
    Sleeping, Water, Bored, HaveSex, TameAnimal,
    Construct, Deconstruct, SuccessfulTaming, FailedTaming, ClearTrash,
    AutoStorage, Trading, LeaveVillage, HandleInn, LoseLoneliness,
    WarmUp, InteractionPositive, InteractionNegative, InteractionPositiveExtreme, InteractionNegativeExtreme,
    Hunting, GivingBirth, ReloadingTrap, Fainted, HarvestCrops,
    HarvestFruits, EmptyOven, TreatDecorativeCrops, MineMountain, FinishFlailing, TreatCrops, DeliveringDelivery
}
