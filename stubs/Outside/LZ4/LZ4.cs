// Stand-in for the LZ4 plugin class LZ4 that the game compresses its save files and building
// templates with (the plugin is not on this machine); the work is handed on to the
// K4os.Compression.LZ4 package. With includeSize the buffer starts with the original length (4
// bytes, little-endian), so decompressBuffer needs no length from its caller.
using System;
using System.Buffers.Binary;
using K4os.Compression.LZ4;

public static class LZ4
{
    private const int SizeHeaderLength = 4;

    /// <summary>level: 0 to 2 is LZ4's fast mode, 3 to 12 its high-compression levels (9 by default).</summary>
    public static byte[] compressBuffer(byte[] inBuffer, int level = 9, bool includeSize = true)
    {
        LZ4Level lz4Level = level < (int)LZ4Level.L03_HC ? LZ4Level.L00_FAST : (LZ4Level)Math.Min(level, (int)LZ4Level.L12_MAX);
        int headerLength = includeSize ? SizeHeaderLength : 0;
        byte[] target = new byte[headerLength + LZ4Codec.MaximumOutputSize(inBuffer.Length)];
        int encodedLength = LZ4Codec.Encode(inBuffer, 0, inBuffer.Length, target, headerLength, target.Length - headerLength, lz4Level);
        if (encodedLength < 0)
        {
            throw new InvalidOperationException("LZ4 compression failed");
        }
        if (includeSize)
        {
            BinaryPrimitives.WriteInt32LittleEndian(target, inBuffer.Length);
        }
        Array.Resize(ref target, headerLength + encodedLength);
        return target;
    }

    /// <summary>
    /// includeSize: the buffer starts with the original length, as compressBuffer writes it with
    /// includeSize. Without it, outLength must give the original length.
    /// </summary>
    public static byte[] decompressBuffer(byte[] inBuffer, bool includeSize = true, int outLength = 0)
    {
        int headerLength = 0;
        if (includeSize)
        {
            outLength = BinaryPrimitives.ReadInt32LittleEndian(inBuffer);
            headerLength = SizeHeaderLength;
        }
        else if (outLength <= 0)
        {
            throw new ArgumentException("The original length is needed for a buffer without its size", nameof(outLength));
        }
        byte[] target = new byte[outLength];
        int decodedLength = LZ4Codec.Decode(inBuffer, headerLength, inBuffer.Length - headerLength, target, 0, outLength);
        if (decodedLength != outLength)
        {
            throw new InvalidOperationException("LZ4 data is damaged or has another length than stored");
        }
        return target;
    }
}
