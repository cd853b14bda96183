/*
 * Implements the analytics interface by writing each event to the log system under the "Analytics"
 * source, with no other destination. Most Log* methods format their arguments into one info
 * message. Crash methods log at warning level, and recorded exceptions at critical level. Named
 * performance events are timed: LogPerfEventStart stores a Stopwatch under the event name,
 * LogPerfEventEnd stops it, reports the elapsed milliseconds through LogCustom, and removes the
 * entry. CrashRecordException ends all events that are still running. Initialize must run first,
 * because every method uses the log it fetches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Engine.Systems
{
    public class LoggingAnalyticsSystem : IAnalyticsSystem
    {
        /// <summary>
        /// Null until Initialize runs; any logging call before then throws NullReferenceException.
        /// </summary>
        private ILogSystem Log;

        /// <summary>
        /// Holds at most one running monitor per event name. An entry exists from its start until
        /// its end.
        /// </summary>
        private Dictionary<string, PerfEventMonitor> perfEventsMapping;

        public LoggingAnalyticsSystem()
        {
            this.perfEventsMapping = new Dictionary<string, PerfEventMonitor>();
        }

        public void Initialize(ISystemProvider provider)
        {
            this.Log = provider.GetSystem<ILogSystem>();
        }

        /// <summary>
        /// Nothing to do here; Initialize has already fetched the log.
        /// </summary>
        public void PostInitialize(ISystemProvider provider)
        {

        }


        public void LogAddToCart(decimal itemPrice, string currency, string itemName, string itemType, string itemId, Dictionary<string, object> customAttributes = null)
        {
            // Only LogCustom expands attribute pairs itself. This method and the other Log*
            // methods pass the dictionary to the formatter as a single argument.
            this.Log.LogInfoSource("AddToCart Price:{0}, Currency:{1}, ItemName:{2}, ItemType:{3}, ItemId:{4}, CustomAttributes:{5}", "Analytics", itemPrice, currency, itemName, itemType, itemId, customAttributes);
        }

        public void LogContentView(string contentName, string contentType, string contentId, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("ContentView ContentName:{0}, ContentType:{1}, ContentId:{2}, CustomAttributes:{3}", "Analytics", contentName, contentType, contentId, customAttributes);
        }

        public void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            // A null or empty dictionary is logged as "none".
            if(customAttributes == null || customAttributes.Count == 0)
            {
                this.Log.LogInfoSource("Custom EventName:{0}, CustomAttributes:none", "Analytics", eventName);
            }
            else
            {
                // Pairs are joined as key=value separated by semicolons, and null values become
                // empty text. For example, {GameId: "g1", Count: 3, Tag: null} gives
                // "GameId=g1;Count=3;Tag=".
                this.Log.LogInfoSource("Custom EventName:{0}, CustomAttributes:{1}", "Analytics", eventName, 
                    String.Join(";", customAttributes.Select(x => x.Key + "=" + (x.Value == null ? "" : x.Value.ToString()))));
            }
        }

        public void LogInvite(string inviteMethod, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("Invite InviteMethod:{0}, CustomAttributes:{1}", "Analytics", inviteMethod, customAttributes);
        }

        public void LogLevelEnd(string levelName, double score, bool levelCompletedSuccesfully, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("LevelEnd LevelName:{0}, Score:{1}, LevelCompletedSuccessfully:{2}, CustomAttributes:{3}", "Analytics", levelName, score, levelCompletedSuccesfully, customAttributes);
        }

        public void LogLevelStart(string levelName, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("LevelStart LevelName:{0}, CustomAttributes:{1}", "Analytics", levelName, customAttributes);
        }

        public void LogLogin(string loginMethod, bool loginSucceeded, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("Login LoginMethod:{0}, LoginSucceeded:{1}, CustomAttributes:{2}", "Analytics", loginMethod, loginSucceeded, customAttributes);
        }

        public void LogPurchase(decimal itemPrice, string currency, bool purchaseSucceeded, string itemName, string itemType, string itemId, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("Purchase ItemPrice:{0}, Currency:{1}, PurchaseSucceeded:{2}, ItemName:{3}, ItemType:{4}, ItemId:{5}, CustomAttributes:{6}", "Analytics", itemPrice, currency, purchaseSucceeded, itemName, itemType, itemId, customAttributes);
        }

        public void LogRating(int rating, string contentName, string contentType, string contentId, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("Rating Rating:{0}, ContentName:{1}, ContentType:{2}, ContentId:{3}, CustomAttributes:{4}", "Analytics", rating, contentName, contentType, contentId, customAttributes);
        }

        public void LogSearch(string query, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("Search Query:{0}, CustomAttributes:{1}", "Analytics", query, customAttributes);
        }

        public void LogShare(string shareMethod, string contentName, string contentType, string contentId, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("Share ShareMethod:{0}, ContentName:{1}, ContentType:{2}, ContentId:{3}, CustomAttributes:{4}", "Analytics", shareMethod, contentName, contentType, contentId, customAttributes);
        }

        public void LogSignUp(string signUpMethod, bool signUpSucceeded, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("SignUp SignUpMethod:{0}, SignUpSucceeded:{1} CustomAttributes:{2}", "Analytics", signUpMethod, signUpSucceeded, customAttributes);
        }

        public void LogStartCheckout(decimal totalPrice, string currency, int itemCount, Dictionary<string, object> customAttributes = null)
        {
            this.Log.LogInfoSource("StartCheckout TotalPrice:{0}, Currency:{1}, ItemCount:{2}, CustomAttributes:{3}", "Analytics", totalPrice, currency, itemCount, customAttributes);
        }

        public void CrashLog(string msg)
        {
            // The Crash* methods only write warnings here; nothing is kept between calls.
            this.Log.LogWarningSource("CrashLog: {0}", "Analytics", msg);
        }

        public void CrashSetString(string key, string value)
        {
            this.Log.LogWarningSource("CrashSetString: Key:{0} Value:{1}", "Analytics", key, value);
        }

        public void CrashSetUserId(string userId)
        {
            this.Log.LogWarningSource("CrashSetUserId: UserId:{0}", "Analytics", userId);
        }

        public void CrashRecordException(Exception e)
        {
            // Ends every running perf event with DueToFailure=true before the exception is logged,
            // so their elapsed times are still reported.
            if(this.perfEventsMapping.Count > 0)
            {
                this.Log.LogCriticalSource("Dumping all perf events due to a crash", "Analytics");
                // A snapshot is needed because LogPerfEventEnd removes entries, and changing the
                // dictionary while enumerating it directly would throw InvalidOperationException.
                var kvPairs = this.perfEventsMapping.ToList();
                foreach(var perfEvent in kvPairs)
                    this.LogPerfEventEnd(perfEvent.Key, new Dictionary<string, object>() { { "DueToFailure", true } });
            }
            this.Log.LogCriticalSource("CrashRecordException: {0}", "Analytics", e.ToString());
        }

        public void CrashRecordUnthrownException(Exception e)
        {
            try
            {
                // Throwing and catching gives an exception that was never thrown a stack trace
                // before its text is logged. An exception that was already thrown has its trace
                // reset to this method.
                throw e;
            }
            catch (Exception pe)
            {
                this.Log.LogCriticalSource("CrashRecordUnthrownException: {0}", "Analytics", pe.ToString());
            }
        }

        public void InitializeForOptIn(bool optedIn)
        {
            // Only logs the opt-in choice; no other state changes.
            this.Log.LogInfoSource("Initializing for optin of: {0}", "Analytics", optedIn);
        }
        
        public void LogPerfEventStart(string eventName, Dictionary<string, object> customAttributes = null)
        {
            PerfEventMonitor monitor;
            // A second start under the same name first ends the running one. Without that, Add
            // below would throw on the duplicate key.
            if (this.perfEventsMapping.TryGetValue(eventName, out monitor))
            {
                this.CrashLog(String.Format("Event {0} already has a start with no stop, finishing now before starting another", eventName));
                // This passes the caller's dictionary on, so End adds PerfTimeInMS to it, and the
                // loop below then records that key as well.
                this.LogPerfEventEnd(eventName, customAttributes);
            }
            DateTime utcNow = DateTime.UtcNow;
            this.Log.LogInfoSource("Starting perf event {0} at DateTime {1}", "Analytics", eventName, utcNow.ToString());
            // The start is logged twice: once as info, and once as a crash breadcrumb at warning
            // level.
            this.CrashLog(String.Format("Starting perf event {0} at DateTime {1}", eventName, utcNow.ToString()));
            if (customAttributes != null)
            {
                foreach(var attrib in customAttributes)
                    this.CrashSetString(attrib.Key, attrib.Value == null ? "" : attrib.Value.ToString());
            }

            // Elapsed time comes from the Stopwatch; the UTC start time is used only in messages.
            monitor = new PerfEventMonitor() { EventName = eventName, Timer = System.Diagnostics.Stopwatch.StartNew(), UTCStartTime = utcNow };
            this.perfEventsMapping.Add(eventName, monitor);
        }

        public void LogPerfEventEnd(string eventName, Dictionary<string, object> customAttributes = null)
        {
            PerfEventMonitor monitor;
            // Ending an unknown or already ended name only warns and returns, leaving the mapping
            // unchanged.
            if (!this.perfEventsMapping.TryGetValue(eventName, out monitor))
            {
                this.CrashLog(String.Format("Event {0} can't stop since it hasn't started.", eventName));
                this.Log.LogWarningSource("Event {0} can't stop since it hasn't started.", "Analytics", eventName);
                return;
            }

            monitor.Timer.Stop();
            var elapsedMs = monitor.Timer.ElapsedMilliseconds;
            // The time printed here is the event's start time, not the time it stopped.
            this.CrashLog(String.Format("Stopping perf event {0} at DateTime {1} with elapsed {2}", eventName, monitor.UTCStartTime.ToString(), elapsedMs));
            this.Log.LogInfoSource("Stopping perf event {0} at DateTime {1} with elapsed {2}", "Analytics", eventName, monitor.UTCStartTime.ToString(), elapsedMs);
            if (customAttributes == null)
                customAttributes = new Dictionary<string, object>();
            
            // Written into the caller's dictionary, replacing any existing PerfTimeInMS key. For
            // example, ending "LoadScene" after 250 ms logs "Perf-LoadScene" with
            // "PerfTimeInMS=250".
            customAttributes["PerfTimeInMS"] = elapsedMs;
            LogCustom("Perf-" + eventName, customAttributes);
            // Removing the entry lets a later start under the same name go ahead without the
            // forced end.
            this.perfEventsMapping.Remove(eventName);
        }
    }
}
