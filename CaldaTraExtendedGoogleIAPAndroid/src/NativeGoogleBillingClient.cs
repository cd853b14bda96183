/*
 * Wraps the Google Play Billing client behind the INativeIAPBillingClient interface so shared code
 * can list products, buy, acknowledge, consume and read purchases. The public operations, directly
 * or through GetPurchasesAsync, first await ConnectAsync, which builds and connects a
 * BillingClient under a lock and reuses it while IsReady holds. Each then calls one billing API
 * and folds the outcome into a CloudOperationResult, logging failures to the analytics system
 * obtained in Initialize. Purchases complete asynchronously: PurchaseAsync registers a
 * TaskCompletionSource before launching the billing flow, and the OnPurchasesUpdated listener
 * completes it, while updates arriving with nothing registered go to OnOutOfBandPurchaseUpdate.
 * Initialize has to run before the other operations, since their error paths use the analytics
 * field it sets.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Extended.Cloud.Common.NativeIAP;
using Android.App;
using CaldaTra.Extended.Cloud.Common;
using Android.BillingClient.Api;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Extended.GoogleIAP.Android.Exceptions;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Extended.GoogleIAP.Android
{
	/// <summary>
	/// Inherits Java.Lang.Object so the instance can be handed to the Java billing library as the
	/// IPurchasesUpdatedListener passed to SetListener.
	/// </summary>
	public class NativeGoogleBillingClient : Java.Lang.Object, INativeIAPBillingClient, IPurchasesUpdatedListener
	{
		/// <summary>
		/// Used twice: as the context when building the BillingClient and as the activity that
		/// hosts the purchase screen in LaunchBillingFlow.
		/// </summary>
		Activity currentActivity;

		/// <summary>
		/// Raised only from HandleUnhandledPurchaseUpdate, when a purchase update arrives with no
		/// PurchaseAsync call waiting for it; the sender is null and the argument is a new, empty
		/// NativePurchaseResult rather than data from the update.
		/// </summary>
		public event EventHandler<NativePurchaseResult> OnOutOfBandPurchaseUpdate;
		public NativeIAPPlatforms RegisteredPlatform { get; private set; }

		/// <summary>
		/// Replaced with a freshly built client each time ConnectAsync finds it missing or not
		/// ready, and the other methods always call through the current instance.
		/// </summary>
		public BillingClient BillingClient { get; private set; }

		/// <summary>
		/// Guards purchaseResultCompletionSource between the purchasing caller that registers it
		/// and the listener callback that completes and clears it.
		/// </summary>
		SemaphoreSlim purchasesUpdatedLock;
		/// <summary>
		/// Non-null only between RegisterForPurchasesUpdatedTask and the next listener callback,
		/// which completes it and sets it back to null.
		/// </summary>
		TaskCompletionSource<BillingClientPurchaseResultWrapper> purchaseResultCompletionSource;

		/// <summary>
		/// Serializes ConnectAsync so two callers cannot build competing clients at once; every
		/// return path in ConnectAsync releases it.
		/// </summary>
		SemaphoreSlim connectLock;

		ISystemProvider systemProvider;
		IAnalyticsSystem analytics;
		/// <summary>
		/// The default product ID list GetProductsAsync queries when it is called with null IDs.
		/// </summary>
		List<string> completeSkuList;

		public NativeGoogleBillingClient(List<string> completeSkuList, Activity rootActivity)
		{
			this.currentActivity = rootActivity;
			// Copies the caller's list, so later changes to the argument do not change the default
			// query.
			this.completeSkuList = new List<string>(completeSkuList);

			// Both semaphores start with one free slot, so each admits a single holder at a time
			// and acts as a mutex.
			purchasesUpdatedLock = new SemaphoreSlim(1);
			connectLock = new SemaphoreSlim(1);
		}

		/// <summary>
		/// Stores the collaborators the other methods depend on; the cloudService argument is not
		/// kept.
		/// </summary>
		public void Initialize(NativeIAPPlatforms registeredPlatform, ICloudServiceSystem cloudService, ISystemProvider systemProvider)
		{
			this.systemProvider = systemProvider;
			this.analytics = systemProvider.GetSystem<IAnalyticsSystem>();
			RegisteredPlatform = registeredPlatform;
		}

		/// <summary>
		/// Returns true at once when the current client is ready; otherwise builds a new client
		/// with this object as listener, starts the connection and awaits the state handler.
		/// Success here means that building, starting and awaiting the connection threw no
		/// exception. Callers check both WasSuccess and Result before going on.
		/// </summary>
		async Task<CloudOperationResult<bool>> ConnectAsync()
		{
			//only 1 reference to this thing should be alive at a given time actually
			await connectLock.WaitAsync();

			//already connected
			if(BillingClient != null && BillingClient.IsReady)
			{
				// Released before the early return because there is no finally block, so each exit
				// must release explicitly or later callers would wait on the lock indefinitely.
				connectLock.Release();
				return new CloudOperationResult<bool>(true);
			}

			// Receives the callback StartConnection reports to and exposes it as an awaitable, so
			// this method can wait for setup to finish before returning.
			BillingClientStateCallbackHandler stateHandler = new BillingClientStateCallbackHandler();

			try
			{
				//set this as caller always
				BillingClient = BillingClient.NewBuilder(currentActivity)
								.EnablePendingPurchases()
								.SetListener(this)
								.Build();

				// StartConnection returns immediately and the outcome arrives on stateHandler,
				// which is why the next step awaits it.
				BillingClient.StartConnection(stateHandler);

				//this is apparently required because......who the hell knows
				bool didSucceed = await stateHandler.AwaitableResult;
			}
			catch(Exception ex)
			{
				// Released here as well so an exception while building or connecting does not
				// leave the lock held.
				connectLock.Release();
				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, $"Hit exception {ex.ToString()}");
			}
			connectLock.Release();
			return new CloudOperationResult<bool>(true, CacheLocation.NoCache, true, "");
		}

		/// <summary>
		/// Queries SKU details for the given IDs, or completeSkuList when null, and copies each
		/// SkuDetails field by field into a NativeInAppBillingProduct. A connect failure, an
		/// exception or a null query result gives a failed result with an empty list; a non-Ok
		/// response code or an empty details list still gives a successful result whose list is
		/// empty.
		/// </summary>
		public async Task<CloudOperationResult<List<NativeInAppBillingProduct>>> GetProductsAsync(List<string> productIds = null, NativeItemType itemType = NativeItemType.NIAPProduct, ITaskReportingContext taskReporting = null)
		{
			if(productIds == null)
				productIds = completeSkuList;

			// Reconnects if the client is missing or not ready; a failure here is logged and
			// returned before any query is built.
			CloudOperationResult<bool> connectResult = await ConnectAsync();
			if(!connectResult.WasSuccess || !connectResult.Result)
			{
				string error = $"Failed to connect google IAPBillingClient due to error {connectResult.ErrorMessage} while trying to getproductsasync";

				analytics.CrashLog(error);

				return new CloudOperationResult<List<NativeInAppBillingProduct>>(new List<NativeInAppBillingProduct>(), CacheLocation.NoCache, false, error);
			}

			try
			{
				SkuDetailsParams.Builder querySkuDetailsBuilder = SkuDetailsParams.NewBuilder();

				// Maps the shared item type to a Google SKU type: NIAPProduct becomes
				// SkuType.Inapp and any other value becomes SkuType.Subs. The same mapping is
				// repeated in GetPurchaseHistoryAsync, GetPurchasesAsync and PurchaseAsync.
				string googleBillingType = itemType == NativeItemType.NIAPProduct ? BillingClient.SkuType.Inapp : BillingClient.SkuType.Subs;
				querySkuDetailsBuilder.SetSkusList(productIds).SetType(googleBillingType);

				QuerySkuDetailsResult skusResult = await BillingClient.QuerySkuDetailsAsync(querySkuDetailsBuilder.Build());
				List<NativeInAppBillingProduct> converted = new List<NativeInAppBillingProduct>();
				if(skusResult != null)
				{
					if(skusResult.Result.ResponseCode == BillingResponseCode.Ok)
					{
						// The null-conditional makes a null SkuDetails compare as false, so a null
						// list and an empty list both skip the loop.
						if(skusResult.SkuDetails?.Count > 0)
						{
							foreach (var item in skusResult.SkuDetails)
							{
								converted.Add(new NativeInAppBillingProduct()
								{
									Description = item.Description,
									LocalizedPrice = item.Price,
									LocalizedIntroductoryPrice = item.IntroductoryPrice,
									CurrencyCode = item.PriceCurrencyCode,
									MicrosIntroductoryPrice = item.IntroductoryPriceAmountMicros,
									MicrosPrice = item.PriceAmountMicros,
									ProductId = item.Sku,
									Name = item.Title,
									Type = item.Type,
									IconUrl = item.IconUrl,
									IntroductoryPrice = item.IntroductoryPrice,
									IntroductoryPriceCycles = item.IntroductoryPriceCycles,
									IntroductoryPricePeriod = item.IntroductoryPricePeriod,
									SubscriptionPeriod = item.SubscriptionPeriod,
									FreeTrialPeriod = item.FreeTrialPeriod,
									OriginalPrice = item.OriginalPrice,
									OriginalPriceAmountMicros = item.OriginalPriceAmountMicros,
								});
							}
						}
					}

					// Reached for any non-null query result, whatever its response code.
					return new CloudOperationResult<List<NativeInAppBillingProduct>>(converted);
				}
			}
			catch(Exception ex)
			{
				string error = $"failed to get native google iap products, with exception {ex.ToString()}";

				analytics.CrashLog(error);
				analytics.CrashRecordException(ex);

				return new CloudOperationResult<List<NativeInAppBillingProduct>>(new List<NativeInAppBillingProduct>(), CacheLocation.NoCache, false, error);
			}

			// Reached only when QuerySkuDetailsAsync returned null without throwing.
			string genericError = "Unknown error occured getting Google IAP Product Inventory";

			analytics.CrashLog(genericError);

			return new CloudOperationResult<List<NativeInAppBillingProduct>>(new List<NativeInAppBillingProduct>(), CacheLocation.NoCache, false, genericError);
		}

		/// <summary>
		/// Consumes the purchase identified by the token. Success requires a connection, no
		/// exception, a non-null ConsumeResult and an Ok response code; each other case returns
		/// false with a message.
		/// </summary>
		public async Task<CloudOperationResult<bool>> ConsumePurchaseAsync(string purchaseToken, ITaskReportingContext taskReporting = null)
		{
			CloudOperationResult<bool> connectResult = await ConnectAsync();
			if(!connectResult.WasSuccess || !connectResult.Result)
			{
				string error = $"Failed to connect while trying to ConsumePurchaseAsync";
				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, error);
			}
			ConsumeResult consumeResult = null;
			try
			{
				// The helper has no handler of its own, so any exception from the billing call
				// surfaces here and is logged and recorded by the catch below.
				consumeResult = await this.doThrowableConsumeAsync(purchaseToken, taskReporting);
			}
			catch (Exception ex)
			{
				string error = $"Encountered exception while trying to consume purchase";

				analytics.CrashLog(error);
				analytics.CrashRecordException(ex);

				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, error);
			}

			if(consumeResult == null)
			{
				string error = $"Encountered null response while trying to consume purchase";

				analytics.CrashLog(error);
				analytics.CrashRecordUnthrownException(new GGLIAPConsumeException($"Null on consume purchase"));

				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, error);
			}
			else if (consumeResult.BillingResult.ResponseCode != BillingResponseCode.Ok)
			{
				// Non-Ok codes are written into the log message and also recorded through
				// CrashRecordUnthrownException as a GGLIAPConsumeException, without throwing to
				// the caller.
				string error = $"Encountered response code {consumeResult.BillingResult.ResponseCode} when attempting consume";

				analytics.CrashLog(error);
				analytics.CrashRecordUnthrownException(new GGLIAPConsumeException($"Error on consume"));

				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, error);
			}
			else
			{
				return new CloudOperationResult<bool>(true);
			}
		}

		/// <summary>
		/// Builds ConsumeParams from the token alone and returns the library's ConsumeResult as
		/// received.
		/// </summary>
		private async Task<ConsumeResult> doThrowableConsumeAsync(string purchaseToken, ITaskReportingContext taskReporting = null)
		{
			ConsumeParams.Builder consumeBuilder = ConsumeParams.NewBuilder();
			consumeBuilder.SetPurchaseToken(purchaseToken);

			var result = await BillingClient.ConsumeAsync(consumeBuilder.Build());

			return result;
		}

		/// <summary>
		/// Acknowledges a purchase only when toAck reports it is not yet acknowledged; an already
		/// acknowledged purchase returns true without calling the billing library.
		/// </summary>
		public async Task<CloudOperationResult<bool>> AcknowledgePurchaseAsync(NativePurchaseResult toAck, ITaskReportingContext taskReporting = null)
		{
			CloudOperationResult<bool> connectResult = await ConnectAsync();
			if(!connectResult.WasSuccess || !connectResult.Result)
			{
				string error = $"Failed to connect google IAPBillingClient due to error {connectResult.ErrorMessage} while trying to ack purchase";

				analytics.CrashLog(error);

				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, error);
			}

			try
			{
				if (toAck.IsAcknowledged == false)
				{
					BillingClientAcknowledgeCallbackHandler callbackHandler = new BillingClientAcknowledgeCallbackHandler();

					AcknowledgePurchaseParams p = AcknowledgePurchaseParams.NewBuilder()
						.SetPurchaseToken(toAck.PurchaseToken)
						.Build();

					// AcknowledgePurchase reports through the callback handler, so the bool
					// awaited from it becomes the result value.
					BillingClient.AcknowledgePurchase(p, callbackHandler);
					bool didSucceed = await callbackHandler.AwaitableResult;

					return new CloudOperationResult<bool>(didSucceed);
				}

				return new CloudOperationResult<bool>(true);
			}
			catch(Exception ex)
			{
				// The caught exception is wrapped as the inner exception of a
				// GGLIAPAckPurchaseException before being recorded.
				string error = $"Failed to ack purchase with sku {toAck.Skus} and order id {toAck.OrderId} with exception";

				analytics.CrashLog(error);
				analytics.CrashRecordUnthrownException(new GGLIAPAckPurchaseException($"Failed to ack purchase", ex));

				return new CloudOperationResult<bool>(false, CacheLocation.NoCache, false, error);
			}
		}

		/// <summary>
		/// Reads the purchase history for one SKU type and converts each record to a
		/// NativePurchaseResult in place rather than through BillingClientHelper. A null query
		/// result, a null BillingResult or a non-Ok code each fail with an empty list, and any
		/// exception is logged and recorded the same way.
		/// </summary>
		public async Task<CloudOperationResult<List<NativePurchaseResult>>> GetPurchaseHistoryAsync(NativeItemType itemType = NativeItemType.NIAPProduct, ITaskReportingContext taskReporting = null)
		{
			CloudOperationResult<bool> connectResult = await ConnectAsync();
			if(!connectResult.WasSuccess || !connectResult.Result)
			{
				string error = $"Failed to connect google IAPBillingClient due to error {connectResult.ErrorMessage} while trying to GetPurchaseHistoryAsync";

				analytics.CrashLog(error);

				return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, error);
			}

			QueryPurchaseHistoryResult result = null;
			try
			{
				string googleBillingType = itemType == NativeItemType.NIAPProduct ? BillingClient.SkuType.Inapp : BillingClient.SkuType.Subs;
				result = await BillingClient.QueryPurchaseHistoryAsync(googleBillingType);

				if(result != null)
				{
					if(result.Result == null)
					{
						string error = $"Failed to get purchase history, result.Result was null";
						analytics.CrashLog(error);
						return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, error);
					}

					if(result.Result.ResponseCode != BillingResponseCode.Ok)
					{
						string err = $"Failed to get purchase history, received code {result.Result.ResponseCode}";
						analytics.CrashLog(err);
						return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, err);
					}

					List<NativePurchaseResult> purchases = new List<NativePurchaseResult>();
					// Substitutes an empty list so an Ok response with no records returns success
					// with zero purchases.
					var historyRecords = result.PurchaseHistoryRecords
						??  new List<PurchaseHistoryRecord>();

					foreach (var p in historyRecords)
					{
						NativePurchaseResult toAdd = new NativePurchaseResult()
						{
							Skus = p.Skus.ToList(),
							PurchaseToken = p.PurchaseToken,
						};

						// PurchaseTime counts milliseconds since the Unix epoch; zero or negative
						// values leave PurchaseDate unset. For example 1000 becomes one second
						// past the epoch.
						if(p.PurchaseTime > 0)
						{
							// FromUnixTimeMilliseconds yields a zero offset, so .DateTime gives
							// the UTC clock time with Kind Unspecified.
							toAdd.PurchaseDate = System.DateTimeOffset.FromUnixTimeMilliseconds(p.PurchaseTime).DateTime;
						}

						toAdd.DeveloperPayload = p.DeveloperPayload;
						toAdd.JsonPayload = p.OriginalJson;
						toAdd.Signature = p.Signature;

						purchases.Add(toAdd);
					}

					return new CloudOperationResult<List<NativePurchaseResult>>(purchases);
				}
				else
				{
					string error = $"Failed to get purchasehistory result was null";
					analytics.CrashLog(error);
					return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, error);
				}
			}
			catch(Exception ex)
			{
				string error = $"Failed to get purchasehistory in googleiapclient due to exception {ex.ToString()}";
				analytics.CrashLog(error);
				analytics.CrashRecordException(ex);
				return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, error);
			}
		}

		/// <summary>
		/// mid jan 2022, queryPurchases and queryPurchaseHistory appears to return identical results,,, does subs change this?;
		/// </summary>
		/// <param name="itemType"></param>
		/// <param name="taskReporting"></param>
		/// <returns></returns>
		public async Task<CloudOperationResult<List<NativePurchaseResult>>> GetPurchasesAsync(NativeItemType itemType = NativeItemType.NIAPProduct, ITaskReportingContext taskReporting = null)
		{
			// Unlike GetPurchaseHistoryAsync, conversion is delegated to
			// BillingClientHelper.ConvertGooglePurchasesToNativePurchases, and the null and
			// response-code checks on the query result are merged into one condition.
			CloudOperationResult<bool> connectResult = await ConnectAsync();
			if(!connectResult.WasSuccess || !connectResult.Result)
			{
				string error = $"Failed to connect google IAPBillingClient due to error {connectResult.ErrorMessage} while trying to GetPurchasesAsync";

				analytics.CrashLog(error);

				return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, error);
			}

			try
			{
				string googleBillingType = itemType == NativeItemType.NIAPProduct ? BillingClient.SkuType.Inapp : BillingClient.SkuType.Subs;

				QueryPurchasesResult result = await BillingClient.QueryPurchasesAsync(googleBillingType);
				// Covers a null query result, a null BillingResult and a non-Ok code in one
				// branch; the message uses null-conditionals, so for a null result the code in the
				// text is empty.
				if(result?.Result == null || result.Result.ResponseCode != BillingResponseCode.Ok)
				{
					string err = $"Failed to get purchases, received code {result?.Result?.ResponseCode}";
					analytics.CrashLog(err);
					return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, err);
				}

				// A null Purchases list is replaced by an empty one, so an Ok response with
				// nothing owned yields success with an empty list.
				return new CloudOperationResult<List<NativePurchaseResult>>(BillingClientHelper.ConvertGooglePurchasesToNativePurchases(result.Purchases ?? new List<Purchase>()));
			}
			catch(Exception ex)
			{
				string error = $"Encountered exception while trying to GetPurchasesAsync";

				analytics.CrashLog(error);
				analytics.CrashRecordException(ex);

				return new CloudOperationResult<List<NativePurchaseResult>>(new List<NativePurchaseResult>(), CacheLocation.NoCache, false, error);
			}
		}

		/// <summary>
		/// hoenstly this function shouldn't really be used in most cases
		/// if it is, filter this list for unconsumed purchases before using this function
		/// </summary>
		/// <param name="skuId"></param>
		/// <param name="itemType"></param>
		/// <param name="taskReporting"></param>
		/// <returns></returns>
		public async Task<CloudOperationResult<NativePurchaseResult>> GetPurchaseBySkuIdAsync(string skuId, NativeItemType itemType = NativeItemType.NIAPProduct, ITaskReportingContext taskReporting = null)
		{
			// Reuses GetPurchasesAsync, so that method's connection, query and logging rules
			// apply, then picks one entry locally.
			var getPurchasesResult = await GetPurchasesAsync(itemType, taskReporting);
			if(getPurchasesResult.WasSuccess == false)
			{
				string error = $"Failed to GetPurchase for Id {skuId} because failed to get purchase list, error was {getPurchasesResult.ErrorMessage}";
				analytics.CrashLog(error);
				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			// Takes the first purchase whose Skus list contains the ID; with purchases [a, b] and
			// [b], asking for b returns the first one. No match is logged and recorded as a
			// failure.
			NativePurchaseResult matchingResult = getPurchasesResult.Result.FirstOrDefault(a => a.Skus.Contains(skuId));
			if(matchingResult == null)
			{
				string error = $"Failed to GetPurchase for Id {skuId} because purchase list didn't contain that id";

				analytics.CrashLog(error);

				analytics.CrashRecordUnthrownException(new GGLIAPGetPurchaseBySKUException($"Failed to get purchase by id"));

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			return new CloudOperationResult<NativePurchaseResult>(matchingResult);
		}

		/// <summary>
		/// Runs a purchase end to end: connects, fetches SkuDetails for just this product,
		/// registers for the listener result, launches the billing UI and classifies the response.
		/// Every failure path tags the crash log with the SkuId before returning a failed result
		/// with null data.
		/// </summary>
		public async Task<CloudOperationResult<NativePurchaseResult>> PurchaseAsync(string productId, NativeItemType itemType = NativeItemType.NIAPProduct, string payload = null, ITaskReportingContext taskReporting = null)
		{
			CloudOperationResult<bool> connectResult = await ConnectAsync();

			if(!connectResult.WasSuccess || !connectResult.Result)
			{
				string error = $"Can't purchase because failed connect with error {connectResult.ErrorMessage}";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			SkuDetailsParams.Builder querySkuDetailsBuilder = SkuDetailsParams.NewBuilder();

			string googleBillingType = itemType == NativeItemType.NIAPProduct ? BillingClient.SkuType.Inapp : BillingClient.SkuType.Subs;

			// The query list holds only productId, and the later FirstOrDefault still matches on
			// Sku so only details for exactly this product are launched.
			querySkuDetailsBuilder.SetSkusList(new List<string>() { productId }).SetType(googleBillingType);

			QuerySkuDetailsResult skusResult = null;
			try
			{
				skusResult = await BillingClient.QuerySkuDetailsAsync(querySkuDetailsBuilder.Build());
			}
			catch(Exception ex)
			{
				string error = $"Can't purchase because filed to get products with an exception";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);
				analytics.CrashRecordException(ex);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			if(skusResult == null)
			{
				string error = $"Can't purchase because filed to get products with null";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			if(skusResult.Result == null)
			{
				string error = $"Can't purchase because result was null";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			if(skusResult.Result.ResponseCode != BillingResponseCode.Ok)
			{
				string error = $"Can't purchase, response code was {skusResult.Result.ResponseCode}";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			SkuDetails matchingProduct = skusResult.SkuDetails?.FirstOrDefault(a => a.Sku.Equals(productId));

			if(matchingProduct == null)
			{
				string error = $"Can't purchase because failed to find sku details in product list";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			// Registration happens before LaunchBillingFlow so that a listener callback arriving
			// quickly finds a completion source to complete instead of being handled as out of
			// band.
			BillingClientPurchaseResultWrapper purchaseResult = null;
			try
			{
				//register for json event when we get a response from that later
				var purchaseTask = await RegisterForPurchasesUpdatedTask();

				BillingFlowParams billingParams = BillingFlowParams.NewBuilder()
					.SetSkuDetails(matchingProduct)
					.Build();

				// The outcome this method acts on arrives through OnPurchasesUpdated and is
				// awaited on the next step.
				var billingResult = BillingClient.LaunchBillingFlow(currentActivity, billingParams);

				//await android's response
				purchaseResult = await purchaseTask;
			}
			catch(Exception ex)
			{
				string error = $"Encountered exception while trying to do purchase";

				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);
				analytics.CrashRecordException(ex);

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			// A null wrapper is logged and recorded as a GGLIAPPurchaseException before returning
			// failure.
			if(purchaseResult == null)
			{
				string error = $"Failed to do purchase because purchaseResult was null somehow";
				analytics.CrashSetString("SkuId", productId);
				analytics.CrashLog(error);
				analytics.CrashRecordUnthrownException(new GGLIAPPurchaseException($"Purchase failed null result"));
				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}

			//we don't always get purchases in certain circumstances even when purchase is successful
			bool isFailure = false;
			// Decides whether a failure is also recorded as an unthrown exception: a user cancel
			// is only logged, while already owned and every other non-Ok code are recorded too.
			bool isExceptionFailure = false;
			string failureReason = string.Empty;

			if(purchaseResult.Result.ResponseCode == BillingResponseCode.UserCancelled)
			{
				isFailure = true;
				isExceptionFailure = false;
				failureReason = "Failed to do purchase, purchase came back as user cancelled";
			}
			else if(purchaseResult.Result.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
			{
				isFailure = true;
				isExceptionFailure = true;
				failureReason = "Failed to do purchase, purchase came back as already owned";
			}
			else if(purchaseResult.Result.ResponseCode != BillingResponseCode.Ok)
			{
				isFailure = true;
				isExceptionFailure = true;
				failureReason = $"Failed to do purchase, purchase came back as {purchaseResult.Result.ResponseCode}";
			}

			// Every failure sets both SkuId and ErrorCode crash keys before logging, so the code
			// travels with the message.
			if(isFailure == true)
			{
				analytics.CrashSetString("SkuId", productId);
				analytics.CrashSetString("ErrorCode", purchaseResult.Result.ResponseCode.ToString());
				analytics.CrashLog(failureReason);

				if(isExceptionFailure == true)
				{
					analytics.CrashRecordUnthrownException(new GGLIAPPurchaseException($"failed to do google purchase with error"));
				}

				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, failureReason);
			}
			else if(purchaseResult.Result.ResponseCode == BillingResponseCode.Ok && purchaseResult.Purchases != null)
			{
				// Looks for the bought product among the purchases delivered by the listener. When
				// it is absent, the method queries owned purchases through GetPurchaseBySkuIdAsync
				// and fails only if that query also finds nothing.
				Purchase purchase = purchaseResult.Purchases.FirstOrDefault(a => a.Skus.Contains(productId));
				NativePurchaseResult returnPurchaseResult = null;
				//android inconsistently returns response codes or data

				if(purchase != null)
				{
					returnPurchaseResult = BillingClientHelper.ConvertGooglePurchaseToNativePurchase(purchase);
				}
				else
				{
					// This fallback reconnects and queries the same SKU type, so a slow or partial
					// listener payload can still resolve to a purchase.
					var getPurchaseBySkuResult = await GetPurchaseBySkuIdAsync(productId, itemType, taskReporting);

					if(getPurchaseBySkuResult.WasSuccess == false)
					{
						string error = $"Had an ok purchase but failed to find purchase with sku of that id, so failed";

						analytics.CrashSetString("SkuId", productId);
						analytics.CrashLog(error);

						analytics.CrashRecordUnthrownException(new GGLIAPPurchaseException($"Failed to find purchase in purchases after successful purchase"));

						return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
					}
					else
					{
						returnPurchaseResult = getPurchaseBySkuResult.Result;
					}
				}

				return new CloudOperationResult<NativePurchaseResult>(returnPurchaseResult);
			}
			else
			{
				// Reached only when the response code is Ok but the listener delivered a null
				// purchase list, since every non-Ok code is handled above.
				string error = $"SHOULD NEVER HIT HERE STATE WAS {purchaseResult.Result.ResponseCode.ToString()}";
				analytics.CrashLog(error);
				analytics.CrashRecordUnthrownException(new GGLIAPPurchaseException($"SHOULD NEVER HIT HERE IN NATIVE PURCHASE"));
				return new CloudOperationResult<NativePurchaseResult>(null, CacheLocation.NoCache, false, error);
			}
		}

		/// <summary>
		/// Called under purchasesUpdatedLock when no purchase is waiting; it ignores both arguments
		/// and raises the event only when it has subscribers.
		/// </summary>
		private void HandleUnhandledPurchaseUpdate(BillingResult billingResult, IList<Purchase> purchases)
		{
			if(this.OnOutOfBandPurchaseUpdate != null)
			{
				this.OnOutOfBandPurchaseUpdate(null, new NativePurchaseResult());
			}
		}

		/// <summary>
		/// Listener entry point called by the billing library; the handler it starts may finish
		/// after this call returns, once it acquires the lock.
		/// </summary>
		public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases)
		{
			HandleOnPurchasesUpdatedAsync(billingResult, purchases);
		}

		/// <summary>
		/// Returns the pending task itself; the outer Task only covers taking the lock. If a source
		/// already exists, the same task is handed back, so overlapping purchases share one result.
		/// </summary>
		private async Task<Task<BillingClientPurchaseResultWrapper>> RegisterForPurchasesUpdatedTask()
		{
			await purchasesUpdatedLock.WaitAsync();

			if(this.purchaseResultCompletionSource == null)
				this.purchaseResultCompletionSource = new TaskCompletionSource<BillingClientPurchaseResultWrapper>();

			var result = this.purchaseResultCompletionSource.Task;

			purchasesUpdatedLock.Release();
			return result;
		}

		/// <summary>
		/// Completes the pending source with the billing result and purchase list, or passes the
		/// update to HandleUnhandledPurchaseUpdate, then clears the field so the next update needs
		/// a new registration.
		/// </summary>
		private async Task HandleOnPurchasesUpdatedAsync(BillingResult billingResult, IList<Purchase> purchases)
		{
			await purchasesUpdatedLock.WaitAsync();

			if(this.purchaseResultCompletionSource != null)
			{
				this.purchaseResultCompletionSource.SetResult(new BillingClientPurchaseResultWrapper(billingResult, purchases));
			}
			else
			{
				this.HandleUnhandledPurchaseUpdate(billingResult, purchases);
			}

			// Cleared in both branches, so one registration receives at most one update.
			this.purchaseResultCompletionSource = null;

			purchasesUpdatedLock.Release();
		}
	}
}
