/*
 * Lists the states of a cauldron; Empty, zero, is the default for a new value.
 */
namespace StructureBehavior
{
    public enum CauldronState
    {
        Empty = 0,
        FilledCauldron = 1,
        Cooking = 2
    }
}
