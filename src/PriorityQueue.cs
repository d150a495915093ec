/*
 * Keeps items in a list laid out as a binary tree, with the children of index i at 2i+1 and 2i+2
 * and no child smaller than its parent. Push sifts a new item up from the end, and Pop moves the
 * last item to the root and sifts it down.
 */
using System.Collections.Generic;

/// <summary>
/// Binary min-heap: Pop returns the smallest item by the comparer given (or by the items' own
/// IComparable order). Equal items come out in no defined order.
/// </summary>
public class PriorityQueue<T>
{
    private readonly List<T> heap = new List<T>();
    private readonly IComparer<T> comparer;

    public PriorityQueue() : this(Comparer<T>.Default)
    {
    }

    public PriorityQueue(IComparer<T> comparer)
    {
        // A null comparer falls back to the default order instead of failing on first use.
        this.comparer = comparer ?? Comparer<T>.Default;
    }

    public int Count
    {
        get { return heap.Count; }
    }

    public void Clear()
    {
        heap.Clear();
    }

    public void Push(T item)
    {
        heap.Add(item);
        int child = heap.Count - 1;
        while (child > 0)
        {
            int parent = (child - 1) / 2;
            if (comparer.Compare(heap[child], heap[parent]) >= 0)
            {
                break;
            }
            Swap(child, parent);
            child = parent;
        }
    }

    public T Pop()
    {
        if (heap.Count == 0)
        {
            throw new System.InvalidOperationException("The priority queue is empty.");
        }
        T top = heap[0];
        int last = heap.Count - 1;
        // With one item, last is 0: the root is copied onto itself, removed, and the loop ends at
        // once.
        heap[0] = heap[last];
        heap.RemoveAt(last);

        int parent = 0;
        while (true)
        {
            int left = parent * 2 + 1;
            if (left >= heap.Count)
            {
                break;
            }
            int right = left + 1;
            // Takes the smaller child, the left one on a tie; sifting stops once the parent is no
            // greater than it.
            int smallest = right < heap.Count && comparer.Compare(heap[right], heap[left]) < 0 ? right : left;
            if (comparer.Compare(heap[smallest], heap[parent]) >= 0)
            {
                break;
            }
            Swap(parent, smallest);
            parent = smallest;
        }
        return top;
    }

    private void Swap(int a, int b)
    {
        T temp = heap[a];
        heap[a] = heap[b];
        heap[b] = temp;
    }
}
