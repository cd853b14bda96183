/*
 * Declares the engine system that turns a tree of serializable reference assets into bytes and
 * back, through a caller's Stream or through a file location. Reading can first pull a raw byte
 * blob and then deserialize it into a DeserializedPackage, or deserialize straight from a stream.
 * Members that read a whole tree take a group count beside the stream offset or location.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using System.Collections.Generic;
using System.IO;

namespace CaldaTra.Engine.Systems
{
    public interface ISerializationSystem : ISystem
    {
        IStraySerializer CurrentSerializer { get; }

        void SerializeAssetTreeToStream(ISerializableReferenceAsset asset, Stream streamToUse);
        void SerializeAssetTree(ISerializableReferenceAsset asset, SerializedFileLocation fileLocation);

        List<ObjectHandle> AllHandlesInSingleObject(ISerializableReferenceAsset asset);

        byte[] ReadBlobForSerializedAssetFileFromFileStream(Stream stream);
        byte[] ReadBlobForSerializedAssetFileFromLocation(AssetInFileLocation assetLocation);
        byte[] ReadBlobForSerializedAssetTreeFromFileStream(Stream stream, int streamOffset, int groupCount);
        byte[] ReadBlobForSerializedAssetTreeFromLocation(AssetInFileLocation assetLocation, int groupCount);

        DeserializedPackage DeserializeAssetTreeFromBlob(PackageToDeserialize toDeserialize);
        DeserializedPackage DeserializeAssetTreeFromFileStream(Stream stream, int streamOffset, int groupCount);

        List<long> ByteSizeOfAllAssetsInFile(AssetInFileLocation assetLocation, int groupCount);

        /// <summary>
        /// Try pattern: the bool result says whether deserializedPackage was filled.
        /// </summary>
        bool TryDeserializeAssetTree(AssetInFileLocation assetLocation, int groupSize, out DeserializedPackage deserializedPackage);

        Stream OpenReadStreamForFile(ulong fileId);
        Stream OpenWriteStreamForFile(ulong fileId);
    }
}
