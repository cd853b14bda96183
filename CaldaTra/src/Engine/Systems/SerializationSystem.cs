/*
 * Writes a graph of reference assets into a package and reads packages back into asset objects.
 * Serializing walks outward from a root asset. Each object passes through surrogate transforms and
 * is flattened into a list of atoms, and the handles found in those atoms extend the walk. Assets
 * whose group id is zero or matches the root's group are written in walk order, and their file
 * positions can be recorded in the asset cache. Reading takes atoms from a file location, stream
 * or blob and rebuilds them back to front. Initialize must run first, because it fetches the
 * helper systems and builds the context that every transform uses.
 */
using ProtoBuf;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Platform;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CaldaTra.Engine.Systems
{
	public class SerializationSystem : ISerializationSystem, ISurrogateTransformer
	{
		IAssetCacheSystem assetCacheSystem;
		ITypeManifestSystem typeManifestSystem;
		IFileSystemAccessor fileAccessor;
		IFilePathSystem filePathSystem;
		/// <summary>
		/// Shared context handed to every surrogate, callback and handle reconstruction;
		/// DeserializeAssetTreeFromBlob swaps its type resolver for the length of one
		/// reconstruction.
		/// </summary>
		StraySerializationContext serializationContext;
		/// <summary>
		/// Set only by the constructor; every public read and write path goes through this
		/// serializer.
		/// </summary>
		IStraySerializer currentSerializer;
		protected ILogSystem Log;

		public IStraySerializer CurrentSerializer => currentSerializer;

		public SerializationSystem(IStraySerializer serializerToUse)
		{
			currentSerializer = serializerToUse;
		}

		public void Initialize(ISystemProvider provider)
		{
			Log = provider.GetSystem<ILogSystem>();
			provider.TryGetSystem(out assetCacheSystem);
			provider.TryGetSystem(out typeManifestSystem);
			provider.TryGetSystem(out fileAccessor);
			provider.TryGetSystem(out filePathSystem);

			// Built after the lookups so the context receives whatever manifest system was found.
			serializationContext = new StraySerializationContext(provider, typeManifestSystem);
		}

		public void PostInitialize(ISystemProvider provider) 
		{
		}

		/// <summary>
		/// Maps the file id to its cached location, converts the platform-independent path and
		/// prefixes the game directory; the drive type from the location goes to the accessor
		/// unchanged. The caller owns the returned stream, as the using blocks below show.
		/// </summary>
		public Stream OpenReadStreamForFile(ulong fileId)
		{
			SerializedFileLocation location = assetCacheSystem.FileLocationForFileId(fileId);
			string platformSpecificFilePath = fileAccessor.ConvertToPlatformSpecificPath(location.PlatformIndependentPath);
			platformSpecificFilePath = Path.Combine(filePathSystem.GameDirectory(), platformSpecificFilePath);

			Log.LogSuperVerboseSource("Opening stream for file id {0} at path {1}", "Serialization", fileId, platformSpecificFilePath);

			FileDriveTypeDefinition driveType = location.FileLocation;
			return fileAccessor.FileReadStream(platformSpecificFilePath, driveType);
		}

		/// <summary>
		/// Resolves the path the same way as the read stream, but first creates the containing
		/// directory when it is absent, so a file id under a new folder can be written.
		/// </summary>
		public Stream OpenWriteStreamForFile(ulong fileId)
		{
			SerializedFileLocation location = assetCacheSystem.FileLocationForFileId(fileId);
			string platformSpecificFilePath = fileAccessor.ConvertToPlatformSpecificPath(location.PlatformIndependentPath);
			platformSpecificFilePath = Path.Combine(filePathSystem.GameDirectory(), platformSpecificFilePath);

			FileDriveTypeDefinition driveType = location.FileLocation;
			string dirName = fileAccessor.DirectoryNameFromPath(platformSpecificFilePath);
			if (!fileAccessor.DirectoryExists(dirName))
			{
				fileAccessor.CreateDirectory(dirName);
			}
			return fileAccessor.FileWriteStream(platformSpecificFilePath, driveType);
		}

		/// <summary>
		/// Passes setLocation true, so every written asset's position in this file is stored in the
		/// asset cache.
		/// </summary>
		public void SerializeAssetTree(ISerializableReferenceAsset asset, SerializedFileLocation fileLocation)
		{
			ulong fileId = assetCacheSystem.FileIdForFileLocation(fileLocation);
			SerializeAssetTree(asset, fileLocation, null, true, null, fileId, currentSerializer);
		}

		/// <summary>
		/// Target file id 0 and setLocation false leave cache locations untouched; the caller's
		/// stream is written but not disposed.
		/// </summary>
		public void SerializeAssetTreeToStream(ISerializableReferenceAsset asset, Stream streamToUse)
		{
			SerializeAssetTree(asset, null, streamToUse, false, null, 0, currentSerializer);
		}

		/// <summary>
		/// Runs in three phases: a breadth-first walk that atomizes each reachable asset once, a
		/// group filter that picks which of them go into this package, and the write through a temp
		/// stream.
		/// </summary>
		private void SerializeAssetTree(ISerializableReferenceAsset asset, SerializedFileLocation fileLocation, Stream streamToUse, bool setLocation, ulong? previousFileId, ulong targetFileId, IStraySerializer serializer)
		{
			HashSet<ISerializableReferenceAsset> assetSet = new HashSet<ISerializableReferenceAsset>();
			HashSet<ObjectHandle> references = new HashSet<ObjectHandle>();
			Dictionary<ISerializableReferenceAsset, List<ObjectHandle>> assetReferenceMapping = new Dictionary<ISerializableReferenceAsset, List<ObjectHandle>>();
			// Used as a growing queue read by index rather than by dequeuing, so it ends up
			// holding every reached asset in discovery order.
			List<ISerializableReferenceAsset> queue = new List<ISerializableReferenceAsset>();
			Dictionary<ISerializableReferenceAsset, List<object>> objMapping = new Dictionary<ISerializableReferenceAsset, List<object>>();

			queue.Add(asset);
			assetSet.Add(asset);

			Log.LogVerboseSource("Serializing Asset tree for asset {0} to location {1}", "Serialization", asset, fileLocation == null ? "MEMORY" : fileLocation.ToString());
			// The count is re-read on each pass, so assets appended during the loop are visited
			// too. assetSet.Add returns false for assets already seen, which stops cycles: with A
			// referencing B and C, and B referencing A, the queue ends as [A, B, C].
			for (int i = 0; i < queue.Count; i++)
			{
				ISerializableReferenceAsset asset2 = queue[i];
				List<object> atomized = DoSurrogateAndAtomizeSingleObject(asset2);

				// Reassigned for each asset, so it only holds the handles found in this asset's
				// own atoms.
				references = GetReferencesForSingleAtomizedObject(atomized);

				if (asset2 == null)
				{
					Log.LogCritical("WTAF IS GOING ON HERE");
				}

				// Dictionary.Add throws on a duplicate or null key; the queue only receives assets
				// that assetSet accepted, so keys are unique.
				assetReferenceMapping.Add(asset2, references.ToList());

				objMapping.Add(asset2, atomized);

				foreach (var reference in references)
				{
					if (assetSet.Add(reference.BaseRef))
					{
						queue.Add(reference.BaseRef);
					}
				}
			}
			List<ISerializableReferenceAsset> assetList = new List<ISerializableReferenceAsset>();
			for (int i = 0; i < queue.Count(); i++)
			{
				assetList.Add(queue[i]);
			}

			// Root first, then breadth-first order; package positions below follow this order.
			List<ISerializableReferenceAsset> assetsInOrder = assetList.ToList();
			List<ISerializableReferenceAsset> assetsInGroup = new List<ISerializableReferenceAsset>();
			List<ulong> allGroupAssetIds = new List<ulong>();

			// We only want to include assets in the serialized group
			// which have not been serialized before, or have not 
			// yet been assigned ids. This may be, however, zero of 
			// the assets being serialized here.
			//
			// Although in theory this is very tricky to do.
			// Consider: one of the children assets happens to be
			// in a different file, which itself has a shared parent with
			// this file...this would cause all sorts of problems with duplicated
			// files if we didn't seperately serialize the shared asset.
			//
			// We want an asset to always exist either in its own file
			// (including the rehoming file), or to share a file that it is
			// already in.

			assetCacheSystem.AssignIdToAsset(asset);
			// The root's id is assigned before its group is read, so the comparison below has a
			// real root group.
			ulong assetGroupId = assetCacheSystem.AssetGroupIdForAsset(asset.SerializedAssetId);
			Dictionary<ulong, List<ISerializableReferenceAsset>> groupIdBins = new Dictionary<ulong, List<ISerializableReferenceAsset>>();
			for (int i = 0; i < assetsInOrder.Count; i++)
			{
				ISerializableReferenceAsset at = assetsInOrder[i];
				assetCacheSystem.AssignIdToAsset(at);
				ulong atId = at.SerializedAssetId;
				ulong atGroupId = assetCacheSystem.AssetGroupIdForAsset(atId);
				// An asset joins this package when it has no group yet (0) or shares the root's
				// group; assets already grouped elsewhere are left out of the write.
				if (atGroupId == 0 || atGroupId == assetGroupId)
				{
					assetsInGroup.Add(at);
					allGroupAssetIds.Add(at.SerializedAssetId);
				}
				List<ISerializableReferenceAsset> groupBin;
				if (!groupIdBins.TryGetValue(atGroupId, out groupBin))
				{
					groupBin = new List<ISerializableReferenceAsset>();
					groupIdBins[atGroupId] = groupBin;
				}
				groupBin.Add(at);
			}

			// All included ids are registered as one group before any bytes are written.
			ulong newGroupId = assetCacheSystem.RegisterToAssetGroup(allGroupAssetIds);

			// When the caller gave no stream, this method opens one for the target file and owns
			// it, disposing it in the finally block.
			Stream stream = streamToUse;
			if (stream == null)
				stream = OpenWriteStreamForFile(targetFileId);
			Stream tempStream = null;

			try
			{
				// NOTE: This is a very tricky detail.
				// The way protobuf-net writes to file changes the root
				// object. It connects to the stream and writes the type
				// manifest and other root affine data to the beginning of the file.
				//
				// Thus, the package is begun on a temp stream and only
				// finished on the stream provided.
				tempStream = fileAccessor.FileWriteStream(Path.Combine(fileAccessor.DefaultGameLocation(FileDriveType.Packaged), 
					"temp.temp"), new FileDriveTypeDefinition(FileDriveType.Packaged));
				// The package is begun on the temp stream; the real stream only receives the
				// finished package.
				serializer.BeginSerializingPackage(tempStream);

				for (int i = 0; i < assetsInGroup.Count; i++)
				{
					ISerializableReferenceAsset at = assetsInGroup[i];
					List<object> atomized = objMapping[at];

					// Atom lists are appended in assetsInGroup order, so i is each asset's
					// position in the package.
					serializer.AppendAtomsAsFileToPackage(atomized, typeManifestSystem);

					if (setLocation)
					{
						// i counts only included assets: with the walk [A, B, C] and B in another
						// group, A is stored at 0 and C at 1.
						assetCacheSystem.SetAssetLocation(at.SerializedAssetId, new AssetInFileLocation(targetFileId, i), at.GetType());
					}
				}

				serializer.FinishSerializingPackage(stream);
			}
			finally 
			{
				// Disposed even when writing throws.
				tempStream?.Dispose();
				// Never dispose a stream we didn't open.
				if (streamToUse == null)
					stream.Dispose();
			}
		}

		/// <summary>
		/// Assigns an id before atomizing so handles and atoms can see it. Returns every surrogate
		/// handle in the flattened atoms as a list, so a repeated reference appears more than once.
		/// </summary>
		public List<ObjectHandle> AllHandlesInSingleObject(ISerializableReferenceAsset asset)
		{
			assetCacheSystem.AssignIdToAsset(asset);
			List<object> atomized = DoSurrogateAndAtomizeSingleObject(asset);
			var all = GetAllReferencesForSingleAtomizedObject(atomized);
			return all.Item1;
		}

		/// <summary>
		/// Passes the offset and group count straight to the serializer and leaves the stream open.
		/// </summary>
		public byte[] ReadBlobForSerializedAssetTreeFromFileStream(
			Stream stream,
			int streamOffset, int groupCount)
		{
			return currentSerializer.ReadRawBytesForAssetGroup(stream, streamOffset, groupCount);
		}

		public byte[] ReadBlobForSerializedAssetFileFromFileStream(
			Stream stream)
		{
			return currentSerializer.ReadRawBytesForEntireFile(stream);
		}

		/// <summary>
		/// Reads the whole file; the location's OffsetInFile is not used here, unlike in the tree
		/// variant below.
		/// </summary>
		public byte[] ReadBlobForSerializedAssetFileFromLocation(AssetInFileLocation assetLocation)
		{
			using (Stream stream = OpenReadStreamForFile(assetLocation.FileId))
			{
				return ReadBlobForSerializedAssetFileFromFileStream(stream);
			}
		}

		public byte[] ReadBlobForSerializedAssetTreeFromLocation(AssetInFileLocation assetLocation, 
			int groupCount)
		{
			using (Stream stream = OpenReadStreamForFile(assetLocation.FileId))
			{
				return ReadBlobForSerializedAssetTreeFromFileStream(
					stream, assetLocation.OffsetInFile, groupCount);
			}
		}

		/// <summary>
		/// The context's type resolver is replaced by the package's own resolutions while its
		/// objects are rebuilt, then put back.
		/// </summary>
		public DeserializedPackage DeserializeAssetTreeFromBlob(PackageToDeserialize toDeserialize)
		{	
			List<object> objects = currentSerializer.ReadAtomsAsFileFromBlob(toDeserialize);

			Tuple<List<ObjectHandle>, Dictionary<ulong, List<ObjectHandle>>> allHandlesToRectify;
			List<SafeLoadAssetReference> safeHandlesToRectify;
			var prevTypeResolution = serializationContext.TypeResolverToUse;
			serializationContext.TypeResolverToUse = toDeserialize.TypeResolutions;
			var all = DoDeserializeAndReconstruct(objects, out allHandlesToRectify, out safeHandlesToRectify);
			serializationContext.TypeResolverToUse = prevTypeResolution;
			return new DeserializedPackage(all, allHandlesToRectify.Item1, allHandlesToRectify.Item2, safeHandlesToRectify);
		}

		/// <summary>
		/// Reads from the caller's stream without disposing it and keeps the context's current type
		/// resolver.
		/// </summary>
		public DeserializedPackage DeserializeAssetTreeFromFileStream(Stream stream,
			int streamOffset, int groupCount)
		{
			List<object> objects = currentSerializer.ReadAtomsAsFileFromPackage(
				stream, streamOffset, groupCount, typeManifestSystem);

			Tuple<List<ObjectHandle>, Dictionary<ulong, List<ObjectHandle>>> allHandlesToRectify;
			List<SafeLoadAssetReference> safeHandlesToRectify;
			var all = DoDeserializeAndReconstruct(objects, out allHandlesToRectify, out safeHandlesToRectify);
			return new DeserializedPackage(all, allHandlesToRectify.Item1, allHandlesToRectify.Item2, safeHandlesToRectify);
		}

		public List<long> ByteSizeOfAllAssetsInFile(AssetInFileLocation assetLocation, int groupCount)
		{
			using (Stream stream = OpenReadStreamForFile(assetLocation.FileId))
			{
				return currentSerializer.ByteSizeOfAllAssetsInFile(
					stream, assetLocation.OffsetInFile, groupCount);
			}
		}

		/// <summary>
		/// Returns false with a null package after logging a missing file, invalid or truncated
		/// data, or a protobuf parse error; any other exception reaches the caller. The stream is
		/// disposed either way.
		/// </summary>
		public bool TryDeserializeAssetTree(AssetInFileLocation assetLocation, int groupCount, out DeserializedPackage deserializedPackage)
		{
			Log.LogSuperVerboseSource("Attempting deserialization of asset at {0}", "Serialization", assetLocation);
			try
			{
				using (Stream stream = OpenReadStreamForFile(assetLocation.FileId))
				{
					List<object> objects = currentSerializer.ReadAtomsAsFileFromPackage(
						stream, assetLocation.OffsetInFile, groupCount, typeManifestSystem);
					Tuple<List<ObjectHandle>, Dictionary<ulong, List<ObjectHandle>>> allHandlesToRectify;
					List<SafeLoadAssetReference> safeHandlesToRectify;
					var all = DoDeserializeAndReconstruct(objects, out allHandlesToRectify, out safeHandlesToRectify);
					deserializedPackage = new DeserializedPackage(all, allHandlesToRectify.Item1, allHandlesToRectify.Item2, safeHandlesToRectify);
					return true;
				}
			}
			catch (FileNotFoundException fe)
			{
				Log.LogErrorSource("Failed to find file {0}, Exception was: {1}", "Serialization",
					assetLocation, fe.ToString());
			}
			catch (InvalidDataException de)
			{
				Log.LogErrorSource("Failed to deserialize asset tree at {0} due to invalid data: {1}",
					"Serialization", assetLocation, de.ToString());
			}
			catch (EndOfStreamException te)
			{
				Log.LogErrorSource("Failed to deserialize asset tree at {0} due to truncated data: {1}",
					"Serialization", assetLocation, te.ToString());
			}
			catch (ProtoException pe)
			{
				Log.LogErrorSource("Failed to deserialize asset tree at {0} due to protobuf parse error: {1}",
					"Serialization", assetLocation, pe.ToString());
			}
			deserializedPackage = null;
			return false;
		}

		/// <summary>
		/// A manifest surrogate wins over the object's own transform, and inheritance is searched.
		/// A null input gets a SurrogateNull from the manifest system. OnBeforeSerialize runs on
		/// the result, so it reaches whichever object is actually written.
		/// </summary>
		public object DoSerializationTransforms(object toTransform)
		{
			object transformedResult = toTransform;
			ISerializableTransformTarget transformTarget;
			if (typeManifestSystem.TryGetSurrogate(toTransform, true, out transformTarget))
			{
				transformTarget.PopulateWithSource(toTransform, serializationContext);
				transformedResult = transformTarget;
			}
			else if (toTransform is ISerializableTransformSource transformSource)
			{
				transformedResult = transformSource.TransformToSerializable(serializationContext);
			}

			if (transformedResult is ISerializableCallbacks serializableCallbacks)
				serializableCallbacks.OnBeforeSerialize(serializationContext);	
			
			return transformedResult;
		}

		/// <summary>
		/// Only transform targets are replaced; their reconstructed source then gets
		/// OnAfterDeserialize. Any other object comes back unchanged.
		/// </summary>
		public object DoDeserializationTransforms(object toTransform)
		{
			if (toTransform is ISerializableTransformTarget transformTarget)
			{
				toTransform = transformTarget.ReconstructSource(serializationContext);
				DoDeserializationCallbacks(toTransform);
			}

			return toTransform;
		}

		public void DoDeserializationCallbacks(object toCallback) 
		{
			if (toCallback is ISerializableCallbacks serializableCallbacks)
				serializableCallbacks.OnAfterDeserialize(serializationContext);
		}

		/// <summary>
		/// Atomizing puts a parent before all of its descendants, so walking from the last node
		/// backward rebuilds children before the parent that consumes them. Each atom reads the
		/// nodes after it, starting at atIdx 0, and the subObjectCount nodes it used are then
		/// removed. Example: [A, X, Y], where A owns X and Y, transforms Y and X, then A reads both
		/// and removes two nodes, leaving [A].
		/// </summary>
		private List<ISerializableReferenceAsset> DoDeserializeAndReconstruct(List<object> objects, 
			out Tuple<List<ObjectHandle>, Dictionary<ulong, List<ObjectHandle>>> handlesToRectify,
			out List<SafeLoadAssetReference> safeHandlesToRectify)
		{
			LinkedList<object> objList = new LinkedList<object>(objects);
			LinkedListNode<object> node = objList.Last;
			int atIdx = 0;
			// Handles are collected from the raw atom list before any node is replaced.
			var handles = GetAllReferencesForSingleAtomizedObject(objects);
			var safeHandles = GetAllSafeReferencesForSingleAtomizedObject(objects);
			while (node != null)
			{
				object obj = node.Value;
				if (obj is ISerializableAtom atomObj)
				{
					atIdx = 0;
					int subObjectCount = 0;
					// Callbacks run on the atom before it reads its sub-atoms, and a transform
					// target's rebuilt source gets its own callback inside
					// DoDeserializationTransforms.
					DoDeserializationCallbacks(obj);
					atomObj.ReconstructFromAtoms(node, ref atIdx, out subObjectCount);
					node.Value = DoDeserializationTransforms(obj);

					for (int i = 0; i < subObjectCount; i++)
					{
						// Remove atoms. Forward iterating ll's are bad.
						objList.Remove(node.Next);
					}
				}
				else 
				{
					DoDeserializationCallbacks(obj);
					node.Value = DoDeserializationTransforms(obj);
				}
				node = node.Previous;
			}
			List<ISerializableReferenceAsset> objs = new List<ISerializableReferenceAsset>();
			node = objList.First;
			while (node != null) 
			{
				// Every node left at the top level must be a reference asset, or this cast throws
				// InvalidCastException.
				objs.Add((ISerializableReferenceAsset)node.Value);
				node = node.Next;
			}

			handlesToRectify = handles;
			safeHandlesToRectify = safeHandles;
			return objs;
		}

		/// <summary>
		/// Uses a set, so the same handle found twice counts once for the walk.
		/// </summary>
		private HashSet<ObjectHandle> GetReferencesForSingleAtomizedObject(List<object> atomizedObject)
		{
			HashSet<ObjectHandle> references = new HashSet<ObjectHandle>();
			for (int i = 0; i < atomizedObject.Count; i++)
			{
				var obj = atomizedObject[i];
				if (obj is SurrogateObjectHandle handle)
				{
					references.Add(handle.ReconstructSourceTyped(serializationContext));
				}
			}
			return references;
		}

		/// <summary>
		/// Files each handle under the id of the closest reference asset before it in atom order,
		/// with key 0 used before any asset appears. Example: [A, h1, B, h2, h3] gives {A: [h1], B:
		/// [h2, h3]}, and the full list [h1, h2, h3].
		/// </summary>
		private Tuple<List<ObjectHandle>, Dictionary<ulong, List<ObjectHandle>>> GetAllReferencesForSingleAtomizedObject(List<object> atomizedObject)
		{
			Dictionary<ulong, List<ObjectHandle>> refToAtomId = new Dictionary<ulong, List<ObjectHandle>>();
			List<ObjectHandle> allRefs = new List<ObjectHandle>();
			ISerializableReferenceAsset parentAsset = null;
			for (int i = 0; i < atomizedObject.Count; i++)
			{
				var obj = atomizedObject[i];
				if (obj is SurrogateObjectHandle handle)
				{
					List<ObjectHandle> handles = null;
					ulong assetId = 0;
					if (parentAsset != null)
						assetId = parentAsset.SerializedAssetId;
					if (!refToAtomId.TryGetValue(assetId, out handles))
					{
						handles = new List<ObjectHandle>();
						refToAtomId[assetId] = handles;
					}
					var castHandle = handle.ReconstructSourceTyped(serializationContext);
					handles.Add(castHandle);
					allRefs.Add(castHandle);
				}
				else if (obj is ISerializableReferenceAsset asset)
				{
					parentAsset = asset;
				}
			}
			return new Tuple<List<ObjectHandle>, Dictionary<ulong, List<ObjectHandle>>>(allRefs, refToAtomId);
		}

		/// <summary>
		/// Only checks the flat list itself; no recursion into the entries.
		/// </summary>
		private List<SafeLoadAssetReference> GetAllSafeReferencesForSingleAtomizedObject(List<object> atomizedObject)
		{
			List<SafeLoadAssetReference> refs = new List<SafeLoadAssetReference>();
			for (int i = 0; i < atomizedObject.Count; i++)
			{
				var obj = atomizedObject[i];
				if (obj is SafeLoadAssetReference handle)
				{
					refs.Add(handle);
				}
			}
			return refs;
		}

		/// <summary>
		/// Flattens recursively in pre-order: the transformed object first, then each sub-atom's
		/// own flattened list. If A yields X and Y, and X yields X1, the result is [A', X', X1',
		/// Y']. allAtomCount starts at 1 for the object itself and only presizes the result.
		/// </summary>
		private List<object> DoSurrogateAndAtomizeSingleObject(object obj)
		{
			object surrogated = DoSerializationTransforms(obj);
			List<object> atomized = new List<object>();

			if (surrogated is ISerializableAtom atomObj)
			{
				atomObj.RetrieveSerializableAtoms(atomized);
				int atomCount = atomized.Count;
				int allAtomCount = 1;
				List<List<object>> pristineAtoms = new List<List<object>>(atomCount);
				for (int i = 0; i < atomCount; i++)
				{
					var subAtoms = DoSurrogateAndAtomizeSingleObject(atomized[i]);
					pristineAtoms.Add(subAtoms);
					allAtomCount += subAtoms.Count;
				}

				List<object> allAtoms = new List<object>(allAtomCount);
				allAtoms.Add(surrogated);
				for (int i = 0; i < atomCount; i++)
				{
					allAtoms.AddRange(pristineAtoms[i]);
				}

				return allAtoms;
			}

			return new List<object>() { surrogated };
		}
	}
}
