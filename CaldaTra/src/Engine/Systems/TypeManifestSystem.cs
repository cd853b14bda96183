using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Systems
{
	/// <summary>
	/// Wraps a TypeManifest and caches per-type lookups; the caches are cleared whenever the
	/// manifest is changed through this system.
	/// </summary>
	public class TypeManifestSystem : ITypeManifestSystem, IMergeableSystem<TypeManifest>
	{
		TypeManifest manifest;
		Dictionary<Type, Type> runtimeSurrogateCache;
		Dictionary<Type, int> runtimeIdByTypeCache;

		public TypeManifestSystem(TypeManifest manifest) 
		{
			this.manifest = manifest;
			runtimeSurrogateCache = new Dictionary<Type, Type>();
			runtimeIdByTypeCache = new Dictionary<Type, int>();
		}
		public void Initialize(ISystemProvider provider) 
		{
			
		}

		public void PostInitialize(ISystemProvider provider)
		{
			
		}

		public int RegisterType(Type type)
		{
			runtimeIdByTypeCache.Clear();
			return manifest.RegisterType(type);
		}

		public Type RetrieveTypeById(int id)
		{
			return manifest.RetrieveTypeById(id);
		}

		public int RetrieveIdByType(Type type)
		{
			int id = -1;
			// The manifest's answer is cached on first lookup; the cache is dropped whenever
			// types are registered, cleared or merged.
			if (!runtimeIdByTypeCache.TryGetValue(type, out id))
			{
				id = manifest.RetrieveIdByType(type);
				runtimeIdByTypeCache.Add(type, id);
			}
			return id;
		}

		public void ClearManifest()
		{
			manifest.Clear();
			runtimeIdByTypeCache.Clear();
			runtimeSurrogateCache.Clear();
		}

		public void MergeManifest(TypeManifest manifest)
		{
			this.manifest.MergeManifest(manifest);
			runtimeIdByTypeCache.Clear();
			runtimeSurrogateCache.Clear();
		}

		public Type[] AllRegisteredTypes()
		{
			return manifest.AllRegisteredTypes();
		}

		public void RegisterSurrogate(Type originType, Type surrogateType)
		{
			manifest.RegisterSurrogate(originType, surrogateType);
			runtimeSurrogateCache.Clear();
		}

		public bool TryRegisterSurrogate(Type originType, Type surrogateType)
		{
			runtimeSurrogateCache.Clear();
			return manifest.TryRegisterSurrogate(originType, surrogateType);
		}

		public void AllRegisteredSurrogates(out Type[] origins, out Type[] surrogates)
		{
			manifest.AllRegisteredSurrogates(out origins, out surrogates);
		}

		public bool TryGetSurrogate(object sourceObject, bool tryInheritance, out ISerializableTransformTarget surrogate)
		{
			surrogate = null; // invalid output.

			if (sourceObject == null) 
			{
				surrogate = new SurrogateNull();
				return true;
			}

			var type = sourceObject.GetType();
			Type returnedSurrogate = null;
			if (!runtimeSurrogateCache.TryGetValue(type, out returnedSurrogate))
			{
				manifest.TryGetSurrogateType(type, tryInheritance, out returnedSurrogate);
				// A null result is cached too, so a type without a surrogate is not searched
				// again until surrogates are registered, cleared or merged.
				runtimeSurrogateCache.Add(type, returnedSurrogate);
			}
			if (returnedSurrogate != null)
			{
				// A new surrogate instance is made per call, so it requires a parameterless
				// constructor and is never shared between objects.
				surrogate = (ISerializableTransformTarget)Activator.CreateInstance(returnedSurrogate);
				return true;
			}
			return false;
		}

		public TypeManifest RootManifest()
		{
			return manifest;
		}

		public void Merge(TypeManifest mergeWith)
		{
			manifest.MergeManifest(mergeWith);
			runtimeIdByTypeCache.Clear();
			runtimeSurrogateCache.Clear();
		}
	}
}
