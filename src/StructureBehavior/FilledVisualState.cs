/*
 * Names what a filled container shows; Wort, being zero, is the default value.
 */
namespace StructureBehavior
{
    public enum FilledVisualState
    {
        Wort = 0,
        Honey = 1,
        Wine = 2
    }
}
