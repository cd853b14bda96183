/*
 * Identifies an asset by the file it lives in and its offset within that file. Both values are
 * serialized with protobuf-net as members 1 and 2, and equality and hashing use exactly these two
 * values, so a location can serve as a dictionary or set key.
 */
using System;
using ProtoBuf;

namespace CaldaTra.Engine.Referencing
{
    [ProtoContract]
    public class AssetInFileLocation : IEquatable<AssetInFileLocation>
    {
        [ProtoMember(1)]
        public ulong FileId { get; set; }
        [ProtoMember(2)]
        public int OffsetInFile { get; set; }

        public AssetInFileLocation()
        {

        }

        public AssetInFileLocation(ulong fileId, int offsetInFile)
        {
            FileId = fileId;
            OffsetInFile = offsetInFile;
        }

        public override int GetHashCode()
        {
            int hashcode = 17;
            // Combines the fields as (17*23 + FileId hash)*23 + offset. For FileId 1 and offset 2
            // that is (391+1)*23+2 = 9018. The arithmetic wraps on overflow in the default
            // unchecked context.
            hashcode = hashcode * 23 + FileId.GetHashCode();
            hashcode = hashcode * 23 + OffsetInFile.GetHashCode();
            return hashcode;
        }

        /// <summary>
        /// Equality compares the file id and the offset; null is never equal.
        /// </summary>
        public bool Equals(AssetInFileLocation other)
        {
            return other != null && FileId == other.FileId && OffsetInFile == other.OffsetInFile;
        }

        public override bool Equals(object obj)
        {
            // A null or a different type falls through to false.
            if (obj is AssetInFileLocation asAsset && Equals(asAsset))
            {
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return $"(FileId:{FileId} OffsetInFile: {OffsetInFile})";
        }
    }
}
