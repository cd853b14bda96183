/*
 * Typed layer over SafeLoadAssetReference that reports T as the asset type and keeps a T-typed
 * copy of whatever handle the base class loads. Reading ReferencedAsset calls TryLoad first, so
 * reading it can start loading.
 */
using System;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using ProtoBuf;
using System.Runtime.CompilerServices;


namespace CaldaTra.Engine.Referencing
{
	/// <summary>
	/// Creates a reference to an asset of type T. 
	/// </summary>
	[ProtoContract]
	public class SafeLoadAssetReference<T> : SafeLoadAssetReference where T : ISerializableReferenceAsset
	{
		private T referencedAsset;

		public override Type TypeOfAsset
		{
			get
			{
				return typeof(T);
			}
		}

		public T ReferencedAsset
		{
			get
			{
				TryLoad();
				return referencedAsset;
			}
		}

		public SafeLoadAssetReference() : base()
		{ }

		public SafeLoadAssetReference(ISystemProvider systemProvider) : base(systemProvider)
		{ }

		public SafeLoadAssetReference(ulong assetId, ISystemProvider systemProvider) : base(assetId, systemProvider)
		{ }

		public SafeLoadAssetReference(T runtimeAsset, ISystemProvider systemProvider) : base(runtimeAsset, systemProvider)
		{ }

		protected override void SetLoadedAsset(ObjectHandle loadedHandle)
		{
			base.SetLoadedAsset(loadedHandle);
			// The cast through object turns BaseRef into T and throws InvalidCastException if it
			// is not a T; a null handle stores default(T).
			referencedAsset = loadedHandle != null ? (T)(object)loadedHandle.BaseRef : default(T);
		}

	}
}
