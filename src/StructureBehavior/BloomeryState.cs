/*
 * Lists the states of a bloomery; Empty, zero, is the default for a new value.
 */
namespace StructureBehavior
{
    public enum BloomeryState
    {
        Empty = 0,
        Blooming = 1,
        Open = 2,
    }
}
