using System.IO;

namespace BigGustave;

/// <summary>
/// Allows consumers to visit all present chunks, including their data.
/// </summary>
public interface IChunkVisitor
{
    /// <summary>
    /// Data is the chunk payload and crc holds that chunk's CRC bytes as read from the stream.
    /// </summary>
    void Visit(Stream stream, ImageHeader header, ChunkHeader chunkHeader, byte[] data, byte[] crc);
}
