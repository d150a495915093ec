// Stand-in for Unity's Unity.Collections.LowLevel.Unsafe namespace (Unity is not on this
// machine). src names the namespace in `using` lines and calls nothing from it; UnsafeUtility,
// the namespace's main class, stands here without members so that the namespace exists.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
    }
}
