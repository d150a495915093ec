// Stand-in for Unity's UnityEngine.ComputeBuffer and GraphicsBuffer (Unity is not on this
// machine): a buffer of count elements of stride bytes kept in memory; SetData writes an array's
// bytes into it and GetData reads them back into an array.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum ComputeBufferType
    {
        Default = 0,
        Constant = 8,
        Structured = 16,
    }

    public enum ComputeBufferMode
    {
        Immutable = 0,
        Dynamic = 1,
    }

    public sealed class ComputeBuffer
    {
        byte[] data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type) : this(count, stride, type, ComputeBufferMode.Immutable) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type, ComputeBufferMode usage)
        {
            if (count <= 0 || stride <= 0)
                throw new ArgumentException("A compute buffer needs a positive count and stride.");
            data = new byte[count * stride];
        }

        /// <summary>Writes the array's bytes from the start of the buffer.</summary>
        public void SetData(Array source) => Copy(source, true);

        /// <summary>Fills the array from the start of the buffer.</summary>
        public void GetData(Array destination) => Copy(destination, false);

        void Copy(Array array, bool toBuffer)
        {
            if (data == null)
                throw new ObjectDisposedException(nameof(ComputeBuffer));
            int bytes = Math.Min(array.Length * Marshal.SizeOf(array.GetType().GetElementType()), data.Length);
            GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                IntPtr address = handle.AddrOfPinnedObject();
                if (toBuffer)
                    Marshal.Copy(address, data, 0, bytes);
                else
                    Marshal.Copy(data, 0, address, bytes);
            }
            finally
            {
                handle.Free();
            }
        }

        public void Release() => data = null;
    }

    /// <summary>Stand-in for Unity's UnityEngine.GraphicsBuffer: src only names it in `using static` lines.</summary>
    public sealed class GraphicsBuffer
    {
        GraphicsBuffer() { }
    }
}
