/*
 * Lists the barrel states of a brewing station, starting at NoBarrel, which is zero.
 */
namespace StructureBehavior
{
    public enum BrewingStationState
    {
        NoBarrel = 0,
        EmptyBarrel = 1,
        FilledBarrel = 2,
        CoveredBarrel = 3,
        SealedBarrel = 4
    }
}
