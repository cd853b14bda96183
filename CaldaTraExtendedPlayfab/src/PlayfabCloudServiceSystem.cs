/*
 * Builds the PlayFab-backed cloud services and exposes them as properties. The constructor only
 * stores its arguments, so every property except NativeIAPBilling stays null until PostInitialize
 * runs. PostInitialize works in a fixed order. It installs a custom HTTP transport with a 4-second
 * timeout, starts native billing, and creates one authentication object. Purchasing and file
 * storage are then built on that same authentication object, the caches are added, each service is
 * initialized, and finally every native auth method receives the provider.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Extended.Cloud.Common;
using CaldaTra.Platform;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using PlayFab;
using CaldaTra.Extended.Cloud.Common.NativeIAP;

namespace CaldaTra.Extended.Playfab
{
	public class PlayfabCloudServiceSystem : ICloudServiceSystem
	{
		string titleId;
		PlayfabAuthentication.AuthPlatform authPlatform;

		IFileSystemAccessor fileSystem;

		Dictionary<NativeAuthPlatforms, INativePlatformAuthenticationBase> nativeAuthMethods;
		IAppLifecycleEvents appLifecycle;

		public ICloudAuthentication CloudAuthentication { get; private set; }

		public ICloudFileStorage CloudFileStorage { get; private set; }

		public Cloud.Common.RealtimeDatabase.ICloudRealtimeDatabase CloudRealtimeDatabase { get; private set; }

		public IInAppPurchasing InAppPurchasing { get; private set; }

		public IAssetPackageLocalCache AssetPackCache { get; private set; }

		public ICloudCache CloudCache { get; private set; }

		public NativeIAPBillingManager NativeIAPBilling { get; private set; }

		public PlayfabCloudServiceSystem(
			string titleId,
			PlayfabAuthentication.AuthPlatform authPlatform,
			Dictionary<NativeAuthPlatforms, INativePlatformAuthenticationBase> nativeAuthMethods,
			NativeIAPBillingManager nativeIAPManager,
			IAppLifecycleEvents appLifecycle)
		{
			this.titleId = titleId;
			this.authPlatform = authPlatform;
			this.nativeAuthMethods = nativeAuthMethods;
			this.NativeIAPBilling = nativeIAPManager;
			this.appLifecycle = appLifecycle;
		}

		#region ISystem impl

		/// <summary>
		/// Does nothing; all construction is deferred to PostInitialize.
		/// </summary>
		public void Initialize(ISystemProvider provider)
		{
		}

		public void PostInitialize(ISystemProvider provider)
		{
			this.fileSystem = provider.GetSystem<IFileSystemAccessor>();

			// Registered before any PlayFab-backed service is created, so their SDK calls go
			// through this transport.
			PlayFab.PluginManager.SetPlugin(new StrayPlayfabHTTP(TimeSpan.FromSeconds(4)),
												 PlayFab.PluginContract.PlayFab_Transport, "");

			NativeIAPBilling.Initialize(this, provider);

			CloudAuthentication = new PlayfabAuthentication(titleId, authPlatform, nativeAuthMethods, provider.GetSystem<IFileSystemAccessor>());

			InAppPurchasing = new PlayfabInAppPurchasing((PlayfabAuthentication)CloudAuthentication, titleId);

			CloudFileStorage = new PlayfabFileStorage((PlayfabAuthentication)CloudAuthentication, titleId, true);

			AssetPackCache = new AssetPackageLocalCache(provider);
			CloudCache = new CloudCache();

			// Initialize runs only after every property is assigned, so each service receives a
			// fully populated system through this.
			CloudAuthentication.Initialize(this, provider);
			InAppPurchasing.Initialize(this, appLifecycle, provider);
			CloudCache.Initialize(this, provider);
			AssetPackCache.Initialize(this, provider);
			CloudFileStorage.Initialize(this, provider);

			// The dictionary must not be null, or foreach throws.
			foreach(var nativeAuth in this.nativeAuthMethods)
			{
				nativeAuth.Value.InitializeSystemProvider(provider);
			}
		}

		#endregion
	}
}
