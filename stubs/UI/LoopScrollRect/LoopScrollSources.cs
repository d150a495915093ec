// Stand-in for the interfaces of the loop scroll rect package (LoopScrollRect; the package is not on
// this machine): where its cells come from, what fills them, and how big they are.
namespace UnityEngine.UI
{
    /// <summary>Hands out the cell objects and takes them back.</summary>
    public interface LoopScrollPrefabSource
    {
        GameObject GetObject(int index);

        void ReturnObject(Transform trans);
    }

    /// <summary>Fills the cell that shows item idx.</summary>
    public interface LoopScrollDataSource
    {
        void ProvideData(Transform transform, int idx);
    }

    /// <summary>Gives the total size of the first itemsCount items.</summary>
    public interface LoopScrollSizeHelper
    {
        Vector2 GetItemsSize(int itemsCount);
    }
}
