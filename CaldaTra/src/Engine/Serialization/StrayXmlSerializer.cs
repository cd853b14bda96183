using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace CaldaTra.Engine.Serialization
{
	/// <summary>
	/// Structure that may be used to serialize individual xml formatted objects
	/// </summary>
	public partial class StrayXmlSerializer : IStraySerializer
	{
		public StrayXmlSerializer(ITypeManifestSystem typeManifestSystem)
		{
			// The serializer starts idle, and BeginSerializingPackage must come before any append
			// or finish.
			packageInProgress = false;
			this.typeManifestSystem = typeManifestSystem;
		}

		public void SetLogger(ILogSystem log)
		{
			this.Log = log;
		}

		/// <summary>
		/// Begins serializing multiple objects into a single "package". Should be matched with a call to FinishSerializingPackage
		/// </summary>
		/// <param name="tempStream">Stream that we'll use as temporary storage</param>
		public void BeginSerializingPackage(Stream tempStream)
		{
			if(packageInProgress)
			{
				Log.LogCriticalSource("Can't begin serializing package when package already in progress", "Serialization");
				throw new NotSupportedException("Can't begin serializing package when package already in progress");
			}
			packageInProgress = true;
			// The temporary stream is not used; entries are buffered in memory in this wrapper.
			inProgressPackage = new StrayXmlWrapper();
		}

		/// <summary>
		///  Serializes an object, and adds it to the end of the package to serialize
		/// </summary>
		public void AppendFileToPackage(object toSerialize, ITypeManifestSystem typeManifest)
		{
			if(!packageInProgress)
			{
				Log.LogCriticalSource("Can't append file to package when package not in progress", "Serialization");
				throw new NotSupportedException("Can't append file to package when package not in progress");
			}
			// Objects are held by reference until the package is finished, so changes made after
			// appending still show up in the written output.
			inProgressPackage.PackageContents.Add(toSerialize);
		}

		/// <summary>
		/// Finishes serializing a package, writes the package itself to the output stream
		/// </summary>
		/// <param name="outputStream">Stream that we should output serialized data onto</param>
		public void FinishSerializingPackage(Stream outputStream)
		{
			if(!packageInProgress)
			{
				Log.LogCriticalSource("Can't finish serializing package when package not in progress", "Serialization");
				throw new NotSupportedException("Can't finish serializing package when package not in progress");
			}
			// The serializer is built with every registered type as an extra type, so objects of
			// those types can be written into the object-typed package list; any other runtime
			// type in the package makes Serialize throw.
			XmlSerializer serializer = GetWrapperSerializer(typeManifestSystem.AllRegisteredTypes());
			serializer.Serialize(outputStream, inProgressPackage);
			// The flag is cleared only after a successful write, so if Serialize throws the
			// package stays open and a new Begin call will throw.
			packageInProgress = false;

		}

		/// <summary>
		/// Reads a single file at the specified offset within the package
		/// </summary>
		/// <param name="inputStream">Stream to read the file from</param>
		/// <param name="index">File offset within package</param>
		public object ReadFileFromPackage(Stream inputStream, int index, ITypeManifestSystem typeManifest)
		{
			// The whole package is deserialized on every call, so reading N entries parses the
			// stream N times; the stream must be positioned at the start of the package.
			XmlSerializer serializer = GetWrapperSerializer(typeManifestSystem.AllRegisteredTypes());
			StrayXmlWrapper packageToRead = (StrayXmlWrapper)serializer.Deserialize(inputStream);

			// The index must be in the range 0 to PackageContents.Count - 1, or the list indexer
			// throws ArgumentOutOfRangeException.
			return packageToRead.PackageContents[index];
		}

		public void AppendAtomsAsFileToPackage(List<object> toSerialize, ITypeManifestSystem typeMappings)
		{
			if(!packageInProgress)
			{
				Log.LogCriticalSource("Can't append file to package when package not in progress", "Serialization");
				throw new NotSupportedException("Can't append file to package when package not in progress");
			}
		}

		public List<object> ReadAtomsAsFileFromPackage(Stream inputStream, int index, int numberOfObjects, ITypeManifestSystem typeMappings)
		{
			return new List<object>();
		}

		/// <summary>
		/// An xml package has no header, so the whole rest of the stream is the file.
		/// </summary>
		public byte[] ReadRawBytesForEntireFile(Stream inputStream)
		{
			using (MemoryStream toRead = new MemoryStream())
			{
				inputStream.CopyTo(toRead);
				return toRead.ToArray();
			}
		}

		/// <summary>
		/// Reads the package and writes the entries from assetGroupStartIndex on, assetGroupSize of
		/// them, as a package of their own, which ReadAtomsAsFileFromBlob reads back.
		/// </summary>
		public byte[] ReadRawBytesForAssetGroup(Stream inputStream, int assetGroupStartIndex, int assetGroupSize)
		{
			StrayXmlWrapper package = ReadPackage(inputStream, typeManifestSystem);
			StrayXmlWrapper group = new StrayXmlWrapper();
			group.PackageContents.AddRange(package.PackageContents.GetRange(assetGroupStartIndex, assetGroupSize));
			return WritePackage(group);
		}

		/// <summary>
		/// The size of each entry is the size of a package holding that entry alone.
		/// </summary>
		public List<long> ByteSizeOfAllAssetsInFile(Stream inputStream, int startIndex, int numberToReturn)
		{
			StrayXmlWrapper package = ReadPackage(inputStream, typeManifestSystem);
			List<long> sizes = new List<long>();
			for (int i = startIndex; i - startIndex < numberToReturn && i < package.PackageContents.Count; i++)
			{
				StrayXmlWrapper single = new StrayXmlWrapper();
				single.PackageContents.Add(package.PackageContents[i]);
				sizes.Add(WritePackage(single).Length);
			}
			return sizes;
		}

		public List<object> ReadAtomsAsFileFromBlob(PackageToDeserialize toDeserialize)
		{
			using (MemoryStream inputStream = new MemoryStream(toDeserialize.BlobToDeserialize))
			{
				return ReadPackage(inputStream, toDeserialize.TypeResolutions).PackageContents;
			}
		}

		private StrayXmlWrapper ReadPackage(Stream inputStream, ITypeManifestSystem typeMappings)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(StrayXmlWrapper), typeMappings.AllRegisteredTypes());
			return (StrayXmlWrapper)serializer.Deserialize(inputStream);
		}

		private byte[] WritePackage(StrayXmlWrapper package)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(StrayXmlWrapper), typeManifestSystem.AllRegisteredTypes());
			using (MemoryStream output = new MemoryStream())
			{
				serializer.Serialize(output, package);
				return output.ToArray();
			}
		}

		/// <summary>
		/// Constructs a new Serializer object so that we can properly interact with multiple streams at once.
		/// </summary>
		/// <returns>New IStraySerializer instance</returns>
		public IStraySerializer CreateNewInstance()
		{
			// A fresh instance keeps its own package state, so two streams can be packaged at once
			// without sharing inProgressPackage; the logger is not carried over.
			return new StrayXmlSerializer(typeManifestSystem);
		}

		private static XmlSerializer GetWrapperSerializer(Type[] extraTypes)
		{
			lock(wrapperSerializerLock)
			{
				if(cachedWrapperSerializer == null || !cachedWrapperTypes.SequenceEqual(extraTypes))
				{
					cachedWrapperSerializer = new XmlSerializer(typeof(StrayXmlWrapper), extraTypes);
					cachedWrapperTypes = (Type[])extraTypes.Clone();
				}
				return cachedWrapperSerializer;
			}
		}

		private static readonly object wrapperSerializerLock = new object();
		private static XmlSerializer cachedWrapperSerializer;
		private static Type[] cachedWrapperTypes;

		private bool packageInProgress;
		private StrayXmlWrapper inProgressPackage;
		private ITypeManifestSystem typeManifestSystem;
		private ILogSystem Log;

		public class StrayXmlWrapper
		{
			public List<object> PackageContents { get; set; }

			public StrayXmlWrapper()
			{
				PackageContents = new List<object>();
			}
		}
	}
}
