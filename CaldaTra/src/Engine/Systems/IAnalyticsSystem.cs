/*
 * Contract for an analytics sink: an opt-in switch, crash reporting, paired performance start and
 * end calls, and typed event logs for commerce, content views, levels, login, sign-up, search,
 * sharing, invites and ratings. Every event method takes an optional customAttributes dictionary
 * that defaults to null, so callers can leave out extra attributes.
 */
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Systems
{
    public interface IAnalyticsSystem : ISystem
    {
        /// <summary>
        /// Retrieves whether analytics are currently opted in.
        /// </summary>
        /// <param name="optedIn"></param>
        /// true is analytics are currently OPTED IN, meaning the current sink
        /// is recording analytics.
        /// false if the user has opted out of these analytics
        void InitializeForOptIn(bool optedIn);

        #region Logging

        /// <summary>
        /// The Crash members feed crash reporting rather than event logs;
        /// CrashRecordUnthrownException takes an Exception that may never have been thrown, and
        /// such an exception has a null StackTrace.
        /// </summary>
        void CrashLog(string msg);
        void CrashSetString(string key, string value);
        void CrashRecordException(Exception e);
        void CrashRecordUnthrownException(Exception e);
        void CrashSetUserId(string userId);

        /// <summary>
        /// eventName is the only parameter that can pair this call with its matching
        /// LogPerfEventEnd.
        /// </summary>
        void LogPerfEventStart(string eventName, Dictionary<string, object> customAttributes = null);

        void LogPerfEventEnd(string eventName, Dictionary<string, object> customAttributes = null);

        /// <summary>
        /// Prices use decimal, which holds base-10 currency amounts such as 0.10 exactly, unlike
        /// float or double; the currency is passed as a separate string.
        /// </summary>
        void LogAddToCart(
            decimal itemPrice,
            string currency,
            string itemName,
            string itemType,
            string itemId,
            Dictionary<string, object> customAttributes = null);

        void LogContentView(
            string contentName,
            string contentType,
            string contentId,
            Dictionary<string, object> customAttributes = null);

        void LogCustom(string eventName, Dictionary<string, object> customAttributes = null);

        void LogInvite(string inviteMethod, Dictionary<string, object> customAttributes = null);

        /// <summary>
        /// score is a double and success a separate bool, so a level can end with a score and still
        /// be marked unsuccessful.
        /// </summary>
        void LogLevelEnd(
            string levelName,
            double score,
            bool levelCompletedSuccesfully,
            Dictionary<string, object> customAttributes = null);

        void LogLevelStart(string levelName, Dictionary<string, object> customAttributes = null);

        void LogLogin(
            string loginMethod,
            bool loginSucceeded,
            Dictionary<string, object> customAttributes = null);

        void LogPurchase(
            decimal itemPrice,
            string currency,
            bool purchaseSucceeded,
            string itemName,
            string itemType,
            string itemId,
            Dictionary<string, object> customAttributes = null);

        /// <summary>
        /// rating is a plain int; this signature enforces no range on it.
        /// </summary>
        void LogRating(
            int rating,
            string contentName,
            string contentType,
            string contentId,
            Dictionary<string, object> customAttributes = null);

        void LogSearch(string query, Dictionary<string, object> customAttributes = null);

        void LogShare(
            string shareMethod,
            string contentName,
            string contentType,
            string contentId,
            Dictionary<string, object> customAttributes = null);

        void LogSignUp(
            string signUpMethod,
            bool signUpSucceeded,
            Dictionary<string, object> customAttributes = null);

        /// <summary>
        /// totalPrice with itemCount describes a whole checkout, whereas LogAddToCart and
        /// LogPurchase each take a single item's price and id.
        /// </summary>
        void LogStartCheckout(
            decimal totalPrice,
            string currency,
            int itemCount,
            Dictionary<string, object> customAttributes = null);

        #endregion
    }
}
