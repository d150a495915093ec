// Stand-in for Unity's Unity.Collections.NativeArray<T> (Unity is not on this machine): a fixed
// length array in managed memory. Copies of the struct, and sub-arrays from GetSubArray, share
// the same elements, as they share native memory in Unity; after Dispose the elements can no
// longer be reached through any copy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>The storage that copies of a NativeArray or NativeList share.</summary>
    internal sealed class NativeBuffer<T>
    {
        internal T[] items;
        internal bool disposed;

        internal NativeBuffer(int capacity, Allocator allocator)
        {
            if (allocator <= Allocator.None)
                throw new ArgumentException("A native container needs a real allocator (Temp, TempJob or Persistent).", nameof(allocator));
            if (capacity < 0)
                throw new ArgumentOutOfRangeException(nameof(capacity), "A length cannot be negative.");
            items = new T[capacity];
        }

        internal T[] Items
        {
            get
            {
                if (disposed)
                    throw new ObjectDisposedException("The native container has been disposed.");
                return items;
            }
        }
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal NativeBuffer<T> buffer;
        readonly int offset;
        readonly int length;
        readonly bool isView;

        /// <summary>
        /// Elements start at default(T) whatever the options: managed memory is always cleared, and
        /// uninitialized memory may hold anything, zero included.
        /// </summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            buffer = new NativeBuffer<T>(length, allocator);
            offset = 0;
            this.length = length;
            isView = false;
        }

        internal NativeArray(NativeBuffer<T> buffer, int offset, int length)
        {
            this.buffer = buffer;
            this.offset = offset;
            this.length = length;
            isView = true;
        }

        public int Length => length;

        public bool IsCreated => buffer != null;

        public T this[int index]
        {
            get => Items()[Index(index)];
            set => Items()[Index(index)] = value;
        }

        T[] Items()
        {
            if (buffer == null)
                throw new ObjectDisposedException("The NativeArray has not been created or has been disposed.");
            return buffer.Items;
        }

        int Index(int index)
        {
            if ((uint)index >= (uint)length)
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{length}' Length.");
            return offset + index;
        }

        /// <summary>A view of length elements from start; writes through it land in this array.</summary>
        public NativeArray<T> GetSubArray(int start, int length)
        {
            if (start < 0 || length < 0 || start + length > this.length)
                throw new ArgumentOutOfRangeException(nameof(start), $"Sub-array ({start}, {length}) lies outside the array of length {this.length}.");
            Items();
            return new NativeArray<T>(buffer, offset + start, length);
        }

        public void CopyFrom(NativeArray<T> array)
        {
            if (array.Length != length)
                throw new ArgumentException($"Source and destination lengths differ ({array.Length} and {length}).");
            Array.Copy(array.Items(), array.offset, Items(), offset, length);
        }

        public void CopyFrom(T[] array)
        {
            if (array.Length != length)
                throw new ArgumentException($"Source and destination lengths differ ({array.Length} and {length}).");
            Array.Copy(array, 0, Items(), offset, length);
        }

        public void Dispose()
        {
            if (buffer == null)
                throw new ObjectDisposedException("The NativeArray has not been created or has been disposed.");
            if (isView)
                throw new InvalidOperationException("A sub-array or a list's array view cannot be disposed; dispose the container it views.");
            buffer.disposed = true;
            buffer = null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] items = Items();
            for (int i = 0; i < length; i++)
                yield return items[offset + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Stand-in for Unity's [ReadOnly] on job fields: jobs here run at once, so it only marks the field.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
