/*
 * Writes and reads packages laid out as a length-prefixed header followed by a body of
 * concatenated groups, each group a run of length-prefixed protobuf objects whose field number is
 * the object's type id from the type manifest. Writing must go BeginSerializingPackage, then any
 * number of AppendAtomsAsFileToPackage calls, then FinishSerializingPackage. The body is buffered
 * in a temp stream because the header, which holds each group's offset, has to come first in the
 * output. Reading parses the header, uses its offsets to cut out a range of groups, and maps each
 * field number back to a type to rebuild the objects.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.IO;

namespace CaldaTra.Engine.Serialization
{
    public class StrayProtoBufSerializer : IStraySerializer
    {
        /// <summary>
        /// Buffer for the body: the caller's seekable temp stream, or a MemoryStream when the
        /// caller's stream is null or cannot seek.
        /// </summary>
        Stream inProgressStream;

        Stream originalTempStream;

        /// <summary>
        /// Set when the fallback MemoryStream is used; FinishSerializingPackage then disposes
        /// originalTempStream as well.
        /// </summary>
        bool disposeOriginalTempStream;

        ProtoBufSerializerHeader inProgressHeader;

        /// <summary>
        /// Guards the Begin, Append, Finish order; each of those methods throws
        /// NotSupportedException when called out of that order.
        /// </summary>
        bool packageInProgress;

        /// <summary>
        /// protobuf-net's static default runtime model, so type configuration on
        /// RuntimeTypeModel.Default elsewhere applies here too.
        /// </summary>
        TypeModel serializationTypeModel;

        public TypeModel ProtoBufTypeModel
        {
            get { return serializationTypeModel; }
        }

        ILogSystem Log;

        public StrayProtoBufSerializer()
        {
            packageInProgress = false;
            serializationTypeModel = RuntimeTypeModel.Default;
        }

        public void SetLogger(ILogSystem log)
        {
            this.Log = log;
        }

        public void BeginSerializingPackage(Stream tempStream)
        {
            if (packageInProgress)
            {
                Log.LogCriticalSource("Can't begin serializing package when package already in progress", "Serialization");
                throw new NotSupportedException("Can't begin serializing package when package already in progress");
            }

            originalTempStream = tempStream;
            disposeOriginalTempStream = false;

            if (tempStream != null && tempStream.CanSeek)
            {
                inProgressStream = tempStream;
            }
            else
            {
                inProgressStream = new MemoryStream();
                disposeOriginalTempStream = true;
            }

            // A fresh header per package, so offsets start again at zero.
            inProgressHeader = new ProtoBufSerializerHeader();
            packageInProgress = true;
        }

        public void FinishSerializingPackage(Stream outputStream)
        {
            if (!packageInProgress)
            {
                Log.LogCriticalSource("Can't finish serializing package when package not in progress", "Serialization");
                throw new NotSupportedException("Can't finish serializing package when package not in progress");
            }

            // Field number 1 tags the header; every reader below deserializes it with the same
            // number and prefix style before touching the body.
            serializationTypeModel.SerializeWithLengthPrefix(outputStream, inProgressHeader, inProgressHeader.GetType(), PrefixStyle.Base128, 1);

            if (inProgressStream.CanSeek)
            {
                // The appends leave the position at the end of the body, so it is rewound to copy
                // the body from its first byte.
                inProgressStream.Seek(0, SeekOrigin.Begin);
            }

            inProgressStream.CopyTo(outputStream);
            // The body buffer is disposed here even when it is the caller's own temp stream.
            inProgressStream.Dispose();

            if (disposeOriginalTempStream && originalTempStream != null)
            {
                originalTempStream.Dispose();
            }

            // Clearing all package state lets the same instance begin a new package.
            inProgressStream = null;
            originalTempStream = null;
            disposeOriginalTempStream = false;
            inProgressHeader = null;
            packageInProgress = false;
        }

        public void AppendAtomsAsFileToPackage(List<object> toSerialize, ITypeManifestSystem typeMappings)
        {
            if (!packageInProgress)
            {
                Log.LogCriticalSource("Can't append file to package when package not in progress", "Serialization");
                throw new NotSupportedException("Can't append file to package when package not in progress");
            }

            // Sum of bytes written for this call's objects, which becomes the size of one group.
            long currOffset = 0;

            for(int i = 0; i < toSerialize.Count; i++)
            {
                using (MemoryStream tempStream = new MemoryStream())
                {
                    // Each object goes to its own MemoryStream so its length, prefix included, can
                    // be counted; the field number is the manifest's type id so the reader can
                    // recover the type.
                    serializationTypeModel.SerializeWithLengthPrefix(tempStream, toSerialize[i], toSerialize[i].GetType(), PrefixStyle.Base128, typeMappings.RetrieveIdByType(toSerialize[i].GetType()));
                    byte[] output = tempStream.ToArray();
                    inProgressStream.Write(output, 0, output.Length);
                    currOffset += output.Length;
                }
            }

            // One offset per call, not per object: the whole list forms one group, and an empty
            // list records a group of zero bytes.
            inProgressHeader.AddOffset(currOffset);
        }

        public byte[] ReadRawBytesForEntireFile(Stream inputStream)
        {
            // The header is read only to move the stream past it; everything after it, the whole
            // body, is returned.
            ProtoBufSerializerHeader header = (ProtoBufSerializerHeader)serializationTypeModel.DeserializeWithLengthPrefix(inputStream, null, typeof(ProtoBufSerializerHeader), PrefixStyle.Base128, 1);

            long startingOffset = inputStream.Position;

            long currentOffset = inputStream.Position;
            long endOffset = inputStream.Length;
            // Uses Length, so the stream must report its length.
            int amountOfData = (int)(endOffset - currentOffset);

            byte[] output = null;
            using (MemoryStream toRead = new MemoryStream())
            {
                int result = 0;
                byte[] buffer = new byte[amountOfData];
                while ((result = inputStream.Read(buffer, 0, amountOfData)) > 0)
                {
                    toRead.Write(buffer, 0, result);
                    amountOfData -= result;
                }
                output = toRead.ToArray();
            }

            return output;
        }

        public byte[] ReadRawBytesForAssetGroup(Stream inputStream, int assetGroupStartIndex, int assetGroupSize)
        {
            ArgumentNullException.ThrowIfNull(inputStream, nameof(inputStream));

            if (assetGroupStartIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(assetGroupStartIndex), assetGroupStartIndex, "Asset group start index cannot be negative.");
            }

            if (assetGroupSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(assetGroupSize), assetGroupSize, "Asset group size must be greater than zero.");
            }

            long initialOffset = inputStream.Position;
            ProtoBufSerializerHeader header = (ProtoBufSerializerHeader)serializationTypeModel.DeserializeWithLengthPrefix(inputStream, null, typeof(ProtoBufSerializerHeader), PrefixStyle.Base128, 1);
            if (header == null)
            {
                throw new InvalidDataException("Serialized package header was null while reading an asset group.");
            }

            if (header.ByteOffsets == null)
            {
                throw new InvalidDataException("Serialized package header did not include byte offsets.");
            }

            if (assetGroupStartIndex >= header.ByteOffsets.Count)
            {
                throw new InvalidDataException($"Requested asset group start index {assetGroupStartIndex} exceeds header offsets count {header.ByteOffsets.Count}.");
            }

            // Offsets in the header are relative to this position, the first byte of the body.
            long packageDataStartOffset = inputStream.Position;

            long startSkip = header.ByteOffsets[assetGroupStartIndex];
            if (startSkip < 0)
            {
                throw new InvalidDataException($"Asset group start offset {startSkip} is invalid.");
            }

            // Moves from the body's start to the group's start, so the stream must be seekable.
            inputStream.Seek(startSkip, SeekOrigin.Current);
            long assetGroupStartOffset = inputStream.Position;

            // assetGroupSize counts groups, not objects. With offsets [0, 10, 25] and
            // FullByteLength 40, start 1 and size 1 end at offset 25 and give 15 bytes; start 1
            // and size 2 have no offset at index 3, so they end at 40 and give 30 bytes.
            long endByteOffset = header.ByteOffsets.Count > assetGroupStartIndex + assetGroupSize ? header.ByteOffsets[assetGroupStartIndex + assetGroupSize] : header.FullByteLength;
            // Turned into an absolute stream position so it can be compared with the group's start
            // position.
            endByteOffset = endByteOffset + packageDataStartOffset;

            int amountOfDataInGroup = (int)(endByteOffset - assetGroupStartOffset);
            if (amountOfDataInGroup < 0)
            {
                throw new InvalidDataException($"Calculated asset group byte length {amountOfDataInGroup} is invalid.");
            }

            byte[] output = null;
            using (MemoryStream toRead = new MemoryStream())
            {
                int result = 0;
                byte[] buffer = new byte[amountOfDataInGroup];
                // Read may return fewer bytes than asked, so the loop keeps reading with a
                // shrinking request until the count reaches zero and Read returns 0.
                while ((result = inputStream.Read(buffer, 0, amountOfDataInGroup)) > 0)
                {
                    toRead.Write(buffer, 0, result);
                    amountOfDataInGroup -= result;
                }
                output = toRead.ToArray();
            }

            return output;
        }

        /// <summary>
        /// Deserializes each length-prefixed item in the blob, in order, until the end of the blob,
        /// giving one list entry per item.
        /// </summary>
        public List<object> ReadAtomsAsFileFromBlob(PackageToDeserialize toDeserialize)
        {
            object deserializedObj = null;
            List<object> Output = new List<object>();
            using (MemoryStream inputStream = new MemoryStream(toDeserialize.BlobToDeserialize))
            {
                while (inputStream.Position < inputStream.Length)
                {
                    // No expected type is passed, so each item's type comes from the delegate,
                    // which looks up the item's field number in the blob's type manifest.
                    deserializedObj = serializationTypeModel.DeserializeWithLengthPrefix(inputStream, null, null, PrefixStyle.Base128, 0,
                        delegate(int s)
                        {
                            return toDeserialize.TypeResolutions.RetrieveTypeById(s);
                        });
                    Output.Add(deserializedObj);
                }
            }

            return Output;
        }

        /// <summary>
        /// Only the header is read. Each size is the next group's offset minus this group's, with
        /// FullByteLength closing the last group: offsets [0, 10, 25] and length 40 give [10, 15,
        /// 15]. Fewer entries than numberToReturn come back when the range runs past the last
        /// group.
        /// </summary>
        public List<long> ByteSizeOfAllAssetsInFile(Stream inputStream, int startIndex, int numberToReturn)
        {
            ProtoBufSerializerHeader header = (ProtoBufSerializerHeader)serializationTypeModel.DeserializeWithLengthPrefix(inputStream, null, typeof(ProtoBufSerializerHeader), PrefixStyle.Base128, 1);

            List<long> outStream = new List<long>();

            for(int i = startIndex; i - startIndex < numberToReturn && i < header.ByteOffsets.Count; i++)
            {
                long endingByte = header.FullByteLength;

                long startByte = header.ByteOffsets[i];

                int endIndex = i + 1;

                if(endIndex < header.ByteOffsets.Count)
                {
                    endingByte = header.ByteOffsets[endIndex];
                }

                outStream.Add(endingByte - startByte);
            }

            return outStream;
        }

        public List<object> ReadAtomsAsFileFromPackage(Stream inputStream, int index, int numberOfObjects, ITypeManifestSystem typeMappings)
        {
            // numberOfObjects is passed as the group count, so it selects whole groups as written
            // by AppendAtomsAsFileToPackage.
            byte[] buffer = ReadRawBytesForAssetGroup(inputStream, index, numberOfObjects);

            return ReadAtomsAsFileFromBlob(new PackageToDeserialize(buffer, typeMappings));
        }

        /// <summary>
        /// The new instance has no logger set and no package in progress.
        /// </summary>
        public IStraySerializer CreateNewInstance()
        {
            return new StrayProtoBufSerializer();
        }
    }
}
