// Stand-in for NativeHeapPriorityQueue of the ProjectDawn.Collections package (the package is not on
// this machine), as PathFinderFast's search uses it for its open list: a binary min-heap, the value
// with the lowest priority comes out first. Like Unity's native containers it is a struct whose
// copies share one storage.
using System;
using Unity.Collections;

namespace ProjectDawn.Collections
{
    public struct NativeHeapPriorityQueue<TPriority, TValue> : IDisposable
        where TPriority : unmanaged, IComparable<TPriority>
        where TValue : unmanaged
    {
        private sealed class Storage
        {
            public TPriority[] priorities = new TPriority[16];
            public TValue[] values = new TValue[16];
            public int count;
        }

        private Storage storage;

        public NativeHeapPriorityQueue(Allocator allocator)
        {
            storage = new Storage();
        }

        public bool IsEmpty => storage.count == 0;

        public void Enqueue(ref TPriority priority, ref TValue value)
        {
            Storage s = storage;
            if (s.count == s.priorities.Length)
            {
                Array.Resize(ref s.priorities, Math.Max(16, s.count * 2));
                Array.Resize(ref s.values, Math.Max(16, s.count * 2));
            }
            // Sift up: the new entry climbs while its priority is below its parent's.
            int index = s.count++;
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                if (priority.CompareTo(s.priorities[parent]) >= 0)
                {
                    break;
                }
                s.priorities[index] = s.priorities[parent];
                s.values[index] = s.values[parent];
                index = parent;
            }
            s.priorities[index] = priority;
            s.values[index] = value;
        }

        /// <summary>Takes out the value with the lowest priority.</summary>
        public TValue Dequeue()
        {
            Storage s = storage;
            if (s.count == 0)
            {
                throw new InvalidOperationException("The priority queue is empty");
            }
            TValue result = s.values[0];
            int last = --s.count;
            TPriority priority = s.priorities[last];
            TValue value = s.values[last];
            // Sift down: the last entry sinks from the root while a child has a lower priority.
            int index = 0;
            while (true)
            {
                int child = index * 2 + 1;
                if (child >= last)
                {
                    break;
                }
                if (child + 1 < last && s.priorities[child + 1].CompareTo(s.priorities[child]) < 0)
                {
                    child++;
                }
                if (s.priorities[child].CompareTo(priority) >= 0)
                {
                    break;
                }
                s.priorities[index] = s.priorities[child];
                s.values[index] = s.values[child];
                index = child;
            }
            if (last > 0)
            {
                s.priorities[index] = priority;
                s.values[index] = value;
            }
            return result;
        }

        public void Dispose()
        {
            storage.count = 0;
            storage.priorities = Array.Empty<TPriority>();
            storage.values = Array.Empty<TValue>();
        }
    }
}
