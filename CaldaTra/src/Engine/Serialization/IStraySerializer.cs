using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
    /// <summary>
    /// Writes and reads asset packages. Files are appended between BeginSerializingPackage and
    /// FinishSerializingPackage.
    /// </summary>
    public interface IStraySerializer
    {
        /// <summary>
        /// Sets where serializer messages are logged.
        /// </summary>
        public void SetLogger(ILogSystem log);

        /// <summary>
        /// Begins a package, buffering into the temporary stream until Finish.
        /// </summary>
        public void BeginSerializingPackage(System.IO.Stream tempStream);
        /// <summary>
        /// Writes the finished package to the output stream.
        /// </summary>
        public void FinishSerializingPackage(System.IO.Stream outputStream);


        /// <summary>
        /// Appends an individual set of objects as a file to be serialized to an already open stream.
        /// Requires the stream to already be open for serialization. Additional changes to serialized objects
        /// would require serializing a new file and appending it again to a new stream.
        /// </summary>
        /// <param name="toSerialize">List of objects that should be serialized. Note that all references to
        /// other objects outside the currently serialized objects will not be serialized with this file.</param>
        public void AppendAtomsAsFileToPackage(List<object> toSerialize, ITypeManifestSystem typeMappings);

        /// <summary>
        /// Returns the bytes of a single asset group, given by its start index and size.
        /// </summary>
        public byte[] ReadRawBytesForAssetGroup(System.IO.Stream inputStream, int assetGroupStartIndex, int assetGroupSize);
        public byte[] ReadRawBytesForEntireFile(System.IO.Stream inputStream);

        /// <summary>
        /// Returns the byte size of each asset, from startIndex, for numberToReturn assets.
        /// </summary>
        public List<long> ByteSizeOfAllAssetsInFile(System.IO.Stream inputStream, int startIndex, int numberToReturn);

        /// <summary>
        /// Reads the atoms from a package that is already in memory.
        /// </summary>
        public List<object> ReadAtomsAsFileFromBlob(PackageToDeserialize toDeserialize);
        /// <summary>
        /// Reads numberOfObjects atoms starting at index; typeMappings resolves the stored types.
        /// </summary>
        public List<object> ReadAtomsAsFileFromPackage(System.IO.Stream inputStream, int index, int numberOfObjects, ITypeManifestSystem typeMappings);

        /// <summary>
        /// Creates a separate serializer so that state is not shared between packages.
        /// </summary>
        public IStraySerializer CreateNewInstance();
    }
}
