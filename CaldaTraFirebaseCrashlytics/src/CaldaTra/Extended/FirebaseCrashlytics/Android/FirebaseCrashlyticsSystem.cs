/*
 * Adapts the engine's IAnalyticsSystem interface to Firebase Crashlytics on Android. Crash calls
 * go to the FirebaseCrashlytics singleton, but only after InitializeForOptIn has run the supplied
 * startup callback with consent. Until then, logs, exceptions and custom keys are skipped, while
 * the user id is always forwarded. Managed exceptions are turned into Java throwables through
 * ConvertToThrowable and the helper in XamarinAndroidExceptionHelper before they are recorded.
 * Each Log method packs its fixed parameters, plus any custom attributes converted to strings,
 * into a new Android Bundle.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Extended.FirebaseCrashlytics.Android
{
    public class FirebaseCrashlyticsSystem : IAnalyticsSystem 
    {
        /// <summary>
        /// Event identifiers exposed as public constants. RatingEventId is also reused in LogRating
        /// as the bundle key for the rating value.
        /// </summary>
        public const string AddToCartEventId = "AddToCart";
        public const string ContentViewEventId = "ContentView";
        public const string InviteEventId = "Invite";
        public const string LevelEndEventId = "LevelEnd";
        public const string LevelStartEventId = "LevelStart";
        public const string LoginEventId = "Login";
        public const string PerfEventEndEventId = "PerfEventEnd";
        public const string PerfEventStartEventId = "PerfEventStart";
        public const string PurchaseEventId = "Purchase";
        public const string RatingEventId = "Rating";
        public const string SearchEventId = "Search";
        public const string SignUpEventId = "SignUp";
        public const string ShareEventId = "Share";
        public const string StartCheckoutEventId = "StartCheckout";

        /// <summary>
        /// Supplied by the caller to start Firebase. InitializeForOptIn invokes it until one
        /// opted-in call completes.
        /// </summary>
        private Action initializeCallback;
        /// <summary>
        /// Gates every Crashlytics call except CrashSetUserId. It becomes true only after the
        /// callback returns, and nothing in this class sets it back to false once it is true.
        /// </summary>
        private bool isInitialized;

        private Context context;

        /// <summary>
        /// Only stores its arguments. Firebase is not touched until InitializeForOptIn runs with
        /// consent.
        /// </summary>
        public FirebaseCrashlyticsSystem(Context context, Action initializeCallback)
        {
            this.initializeCallback = initializeCallback;
            this.context = context;
        }

        /// <summary>
        /// Left empty, because Crashlytics is started from InitializeForOptIn rather than from
        /// engine initialization.
        /// </summary>
        public void Initialize(ISystemProvider provider)
        {
            
        }

        public void PostInitialize(ISystemProvider provider)
        {
            
        }

        public void InitializeForOptIn(bool optedIn)
        {
            // Once initialized, later calls return at once. Opting out afterwards therefore does
            // not stop reporting, and the callback never runs a second time.
            if (!isInitialized)
            {
                if (optedIn)
                {
                    // The flag is set after the callback, so if the callback throws, isInitialized
                    // stays false and the next opted-in call tries again. A null callback throws
                    // NullReferenceException here.
                    initializeCallback();
                    isInitialized = true;
                }
                else
                {
                    // Opting out before any opt-in leaves the system off, and a later call with
                    // true can still start it.
                    isInitialized = false;
                }
            }
        }

        public void CrashLog(string msg)
        {
            // Before opt-in the message is discarded, not buffered for later.
            if (isInitialized)
            {
                global::Firebase.Crashlytics.FirebaseCrashlytics.Instance.Log(msg);
            }
        }

        public void CrashRecordException(Exception e)
        {
            if (isInitialized)
            {
                // The exception is converted as is. An exception object that was never thrown has
                // no stack trace, which is the case CrashRecordUnthrownException handles.
                global::Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(ConvertToThrowable(e));
            }
        }

        /// <summary>
        /// If Xamarin.Android needs to throw it in order to do the interop in the first place,
        /// it gets lost on the way, as Xamarin.Android has no memory of the exception anymore and
        /// just creates an exception with native stack trace info which has nothing to do with your
        /// C#-code itself. However, you can manually report exceptions which have never been thrown.
        /// </summary>
        /// <param name="e"></param>
        public void CrashRecordUnthrownException(Exception e)
        {
            if (isInitialized)
            {
                try
                {
                    // Throwing e here gives it a managed stack trace that begins in this method,
                    // and the catch receives that same object. If e is null, the throw raises a
                    // NullReferenceException, and that exception is what gets recorded.
                    throw e;
                }
                catch (Exception ex)
                {
                    global::Firebase.Crashlytics.FirebaseCrashlytics.Instance.RecordException(ConvertToThrowable(ex));
                }
            }
        }

        public void CrashSetString(string key, string value)
        {
            if (isInitialized)
            {
                // SetCustomKey attaches the pair to later crash reports. Pairs set before opt-in
                // are lost, not queued.
                global::Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetCustomKey(key, value);
            }
        }

        public void CrashSetUserId(string userId)
        {
            // analytics isn't explicitly a dependancy or simulation in engine core, userid can always be set (as opposed to normal analytics calls which only happen with consent)
            global::Firebase.Crashlytics.FirebaseCrashlytics.Instance.SetUserId(userId);
        }

        public void LogAddToCart(decimal itemPrice, string currency, string itemName, string itemType, string itemId, Dictionary<string, object> customAttributes = null)
        {
            // The fixed keys are written first, with ItemPrice as a double and the rest as
            // strings.
            var bundle = new Bundle();
            // Converting decimal to double can round but cannot overflow. For example, 19.99m
            // becomes the nearest double, 19.989999999999998…
            bundle.PutDouble("ItemPrice", (double)itemPrice);
            bundle.PutString("Currency", currency);
            bundle.PutString("ItemName", itemName);
            bundle.PutString("ItemType", itemType);
            bundle.PutString("ItemId", itemId);
            if (customAttributes != null)
            {
                // Custom attributes are written after the fixed keys, so a custom key with the
                // same name, such as "Currency", overwrites the fixed value. A null attribute
                // value is stored as a null string.
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogContentView(string contentName, string contentType, string contentId, Dictionary<string, object> customAttributes = null)
        {
            // Follows the LogAddToCart pattern with three content strings. A null string is stored
            // as a null value under its key.
            var bundle = new Bundle();
            bundle.PutString("ContentName", contentName);
            bundle.PutString("ContentType", contentType);
            bundle.PutString("ContentId", contentId);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            // Null attributes return before any Bundle is created. An empty dictionary produces an
            // empty Bundle.
            if (customAttributes == null)
                return;

            var bundle = new Bundle();
            foreach (KeyValuePair<string, object> attribute in customAttributes)
            {
                bundle.PutString(attribute.Key, attribute.Value?.ToString());
            }
        }

        public void LogInvite(string inviteMethod, Dictionary<string, object> customAttributes = null)
        {
            // Holds a single fixed key, InviteMethod, followed by any custom attributes.
            var bundle = new Bundle();
            bundle.PutString("InviteMethod", inviteMethod);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogLevelEnd(string levelName, double score, bool levelCompletedSuccesfully, Dictionary<string, object> customAttributes = null)
        {
            // Score stays a double and the completion flag stays a boolean. Only the custom
            // attributes are flattened to strings.
            var bundle = new Bundle();
            bundle.PutString("LevelName", levelName);
            bundle.PutDouble("Score", score);
            bundle.PutBoolean("LevelCompletedSuccessfully", levelCompletedSuccesfully);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogLevelStart(string levelName, Dictionary<string, object> customAttributes = null)
        {
            var bundle = new Bundle();
            bundle.PutString("LevelName", levelName);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogLogin(string loginMethod, bool loginSucceeded, Dictionary<string, object> customAttributes = null)
        {
            // LoginSucceeded is stored as a boolean next to the method string.
            var bundle = new Bundle();
            bundle.PutString("LoginMethod", loginMethod);
            bundle.PutBoolean("LoginSucceeded", loginSucceeded);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }
        public void LogPerfEventEnd(string eventName, Dictionary<string, object> customAttributes = null)
        {
            // Builds the same bundle shape as LogPerfEventStart, so only the method called tells a
            // start from an end. A start and its end share whatever EventName value the caller
            // passes.
            var bundle = new Bundle();
            bundle.PutString("EventName", eventName);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogPerfEventStart(string eventName, Dictionary<string, object> customAttributes = null)
        {
            var bundle = new Bundle();
            bundle.PutString("EventName", eventName);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogPurchase(decimal itemPrice, string currency, bool purchaseSucceeded, string itemName, string itemType, string itemId, Dictionary<string, object> customAttributes = null)
        {
            // Same keys as LogAddToCart plus a PurchaseSucceeded boolean. The price gets the same
            // decimal-to-double rounding.
            var bundle = new Bundle();
            bundle.PutDouble("ItemPrice", (double)itemPrice);
            bundle.PutString("Currency", currency);
            bundle.PutBoolean("PurchaseSucceeded", purchaseSucceeded);
            bundle.PutString("ItemName", itemName);
            bundle.PutString("ItemType", itemType);
            bundle.PutString("ItemId", itemId);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogRating(int rating, string contentName, string contentType, string contentId, Dictionary<string, object> customAttributes = null)
        {
            var bundle = new Bundle();
            // The rating is stored as an int under the key "Rating", taken from RatingEventId, so
            // a rating of 4 stays 4.
            bundle.PutInt(RatingEventId, rating);
            bundle.PutString("ContentName", contentName);
            bundle.PutString("ContentType", contentType);
            bundle.PutString("ContentId", contentId);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogSearch(string query, Dictionary<string, object> customAttributes = null)
        {
            // The search text goes in unchanged under Query, including an empty or null query.
            var bundle = new Bundle();
            bundle.PutString("Query", query);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogShare(string shareMethod, string contentName, string contentType, string contentId, Dictionary<string, object> customAttributes = null)
        {
            // Combines the ShareMethod string with the same three content keys used by
            // LogContentView.
            var bundle = new Bundle();
            bundle.PutString("ShareMethod", shareMethod);
            bundle.PutString("ContentName", contentName);
            bundle.PutString("ContentType", contentType);
            bundle.PutString("ContentId", contentId);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogSignUp(string signUpMethod, bool signUpSucceeded, Dictionary<string, object> customAttributes = null)
        {
            // Stores the method string and a SignUpSucceeded boolean, followed by any custom
            // attributes.
            var bundle = new Bundle();
            bundle.PutString("SignupMethod", signUpMethod);
            bundle.PutBoolean("SignUpSucceeded", signUpSucceeded);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        public void LogStartCheckout(decimal totalPrice, string currency, int itemCount, Dictionary<string, object> customAttributes = null)
        {
            // TotalPrice rounds the same way as ItemPrice. ItemCount is stored as an int with no
            // range check, so a count of 0 or a negative count passes through unchanged.
            var bundle = new Bundle();
            bundle.PutDouble("TotalPrice", (double)totalPrice);
            bundle.PutString("Currency", currency);
            bundle.PutInt("ItemCount", itemCount);
            if (customAttributes != null)
            {
                foreach (KeyValuePair<string, object> attribute in customAttributes)
                {
                    bundle.PutString(attribute.Key, attribute.Value?.ToString());
                }
            }
        }

        #region NativeThrowableManagedExceptionsStandalone

        /// <summary>
        /// Converts an exception you catch in a C#-habitat into an appropriate Java.Lang.Throwable that
        /// can be submitted to Crashlytics using RecordException(...)
        /// </summary>
        /// <param name="exception">A regular C# exception.</param>
        /// <returns>A Java.Lang.Throwable you can submit to RecordException(...)</returns>
        public static Java.Lang.Throwable ConvertToThrowable(Exception exception)
        {
            // FromException yields a Java throwable for the managed exception, so the Java
            // Crashlytics SDK can accept it.
            var original = Java.Lang.Throwable.FromException(exception);

            // Every recorded exception passes through this step, so a change to the helper changes
            // what Crashlytics receives.
            return ParseFromSystemExceptionCaused(original);
        }

        /// <summary>
        /// Passes the throwable through the exception helper before it is sent to Crashlytics.
        /// </summary>
        /// <param name="original">Original.</param>
        public static Java.Lang.Throwable ParseFromSystemExceptionCaused(Java.Lang.Throwable original)
        {
            // The helper returns its argument as is, so the result here is the throwable produced
            // by FromException.
            return XamarinAndroidExceptionHelper.AndroidExceptionHelper.ParseFromSystemExceptionCaused(original);
        }

        #endregion
    }
}
