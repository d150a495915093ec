// Stand-in for Unity's Unity.Collections.NativeList<T> (Unity is not on this machine): a growable
// list in managed memory whose copies share the same items, as they share native memory in Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        sealed class ListData
        {
            internal NativeBuffer<T> buffer;
            internal int count;
        }

        ListData data;

        public NativeList(Allocator allocator) : this(1, allocator) { }

        public NativeList(int initialCapacity, Allocator allocator)
        {
            data = new ListData { buffer = new NativeBuffer<T>(Math.Max(initialCapacity, 1), allocator) };
        }

        public int Length => Data().count;

        public bool IsCreated => data != null;

        public T this[int index]
        {
            get => Data().buffer.Items[Index(index)];
            set => Data().buffer.Items[Index(index)] = value;
        }

        ListData Data()
        {
            if (data == null)
                throw new ObjectDisposedException("The NativeList has not been created or has been disposed.");
            return data;
        }

        int Index(int index)
        {
            if ((uint)index >= (uint)Data().count)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{data.count}' Length.");
            return index;
        }

        public void Add(T value) => Add(ref value);

        public void Add(ref T value)
        {
            ListData d = Data();
            T[] items = d.buffer.Items;
            if (d.count == items.Length)
            {
                Array.Resize(ref items, items.Length * 2);
                d.buffer.items = items;
            }
            items[d.count++] = value;
        }

        /// <summary>The list's items as an array that shares them, as Unity's conversion gives.</summary>
        public static implicit operator NativeArray<T>(NativeList<T> list)
        {
            ListData d = list.Data();
            return new NativeArray<T>(d.buffer, 0, d.count);
        }

        /// <summary>
        /// Only this copy loses its data; other copies still read Length without error, where
        /// Unity, with collection safety checks on, throws on every copy after Dispose.
        /// </summary>
        public void Dispose()
        {
            Data().buffer.disposed = true;
            data = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            ListData d = Data();
            for (int i = 0; i < d.count; i++)
                yield return d.buffer.Items[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
