/*
 * Lists the states of a filtering tub; Empty, zero, is the default for a new value.
 */
namespace StructureBehavior
{
    public enum FilteringTubState
    {
        Empty = 0,
        Prepared = 1,
        Filled = 2,
        Sealed = 3
    }
}
