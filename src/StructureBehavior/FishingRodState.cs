/*
 * Lists the states of a fishing rod; Empty, zero, is the default for a new value.
 */
namespace StructureBehavior
{
    public enum FishingRodState
    {
        Empty = 0,
        InWater = 1,
        WithFish = 2,
        Dirty = 3
    }
}
