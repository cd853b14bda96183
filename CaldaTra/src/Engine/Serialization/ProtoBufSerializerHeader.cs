/*
 * Tracks where each appended group of bytes starts in a package body, relative to the body's
 * start, with FullByteLength holding the body's total size.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class ProtoBufSerializerHeader
    {
        long runningSize;

        [ProtoMember(1)]
        public List<long> ByteOffsets { get; set; }

        [ProtoMember(2)]
        public long FullByteLength { get; set; }

        public ProtoBufSerializerHeader()
        {
            ByteOffsets = [];
            runningSize = 0;
            FullByteLength = 0;
        }

        public void AddOffset(long size)
        {
            // The offset is taken before the size is added, so sizes 10 then 5 give ByteOffsets
            // [0, 10] and FullByteLength 15.
            ByteOffsets.Add(runningSize);
            runningSize += size;
            FullByteLength = runningSize;
        }
    }
}
