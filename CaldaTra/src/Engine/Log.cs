/*
 * Routes log calls to pluggable writers. Every level-specific method funnels into LogLineSource,
 * which drops messages above CurrentLogLevel, formats the text, stamps it into a LogMessage, and
 * hands it first to the writers under its trace source and then to those under LogSource_All.
 * Writers are registered through AddLogWriter, which initializes them against this Log, and they
 * can call back into FormatMessage to turn a LogMessage into aligned text. The prefix, padding and
 * trace-source tables are built once in the constructor and shared by every later call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace CaldaTra.Engine {
    public class Log : ILogSystem {
        public string GameName { get; set; }
        /// <summary>
        /// Only read once, by the constructor, to seed CurrentLogLevel; changing it afterwards has
        /// no effect on filtering.
        /// </summary>
        public LogLevel DefaultLogLevel = LogLevel.Verbose;
        /// <summary>
        /// Messages whose numeric level is greater than this are dropped in LogLineSource, so a
        /// lower value lets fewer messages through.
        /// </summary>
        public LogLevel CurrentLogLevel;
        /// <summary>
        /// Key of the catch-all writer list; writers here receive every message that passes the
        /// level filter, whatever its trace source.
        /// </summary>
        public const string LogSource_All = "AllLogsSource";

        private TextWriter _strayListener;
        private string _defaultSourceName;
        /// <summary>
        /// Keyed by the integer level 0 to 5; FormatMessage indexes this with LogMessage.Level, so
        /// any other level throws KeyNotFoundException there.
        /// </summary>
        private Dictionary<int, string> _logLevelPrefixes;
        private Dictionary<int, string> _logLevelMultilinePadding;
		/// <summary>
		/// Reused by every FormatMessage call and cleared at its start, so FormatMessage is not
		/// reentrant on one Log.
		/// </summary>
		private StringBuilder _formatBuilder;
        /// <summary>
        /// Fixed set of source names filled in constructTraceSources; AddLogWriter with any other
        /// name throws, while logging to such a name only reaches the LogSource_All writers.
        /// </summary>
        private Dictionary<string, List<ILogWriter>> _traceSources;
        /// <summary>
        /// Exposes the live dictionary itself, so lists changed through it change dispatch
        /// directly.
        /// </summary>
        public Dictionary<string, List<ILogWriter>> MappedListenerWriters => _traceSources;

        private string _timeFormat;
        private string _timePadding;
        private string _tracesourceFormat;

        /********************************/

        public Log() {
            CurrentLogLevel = DefaultLogLevel;
            GameName = "SE"; //default game name is SE (CaldaTra), but we like to keep the SE signature

            _formatBuilder = new StringBuilder();

            _defaultSourceName = "CaldaTra";

            constructPrefixes();
            constructTraceSources();

            // The padding relies on the formatted time having the same length as this pattern: the
            // pattern is 16 characters and a time such as 13:05:09:123456- is also 16, so
            // continuation lines line up.
            _timeFormat = "HH:mm:ss:ffffff-";
            _timePadding = "".PadLeft(_timeFormat.Length);
            // With GameName SE and source Input this gives (SE)-(Input)-, which is 13 characters,
            // and FormatMessage pads continuation lines by that same width.
            _tracesourceFormat = "({0})-({1})-";
        }

        public void Initialize(Systems.ISystemProvider provider) {

        }

        public void PostInitialize(Systems.ISystemProvider provider)
        {
            
        }

        /********************************/

        private void constructPrefixes() {
            _logLevelPrefixes = new();

            _logLevelPrefixes.Add(0, "CRITICAL: ");
            _logLevelPrefixes.Add(1, "ERROR: ");
            _logLevelPrefixes.Add(2, "Warning: ");
            _logLevelPrefixes.Add(3, "Info: ");
            _logLevelPrefixes.Add(4, "Verbose: ");
            _logLevelPrefixes.Add(5, "SuperVerbose: ");

            _logLevelMultilinePadding = new();

            // Each padding is blank space as wide as its prefix, e.g. "ERROR: " is 7 characters,
            // so level 1 gets 7 spaces.
            _logLevelMultilinePadding.Add(0, "".PadLeft(_logLevelPrefixes[0].Length));
            _logLevelMultilinePadding.Add(1, "".PadLeft(_logLevelPrefixes[1].Length));
            _logLevelMultilinePadding.Add(2, "".PadLeft(_logLevelPrefixes[2].Length));
            _logLevelMultilinePadding.Add(3, "".PadLeft(_logLevelPrefixes[3].Length));
            _logLevelMultilinePadding.Add(4, "".PadLeft(_logLevelPrefixes[4].Length));
            _logLevelMultilinePadding.Add(5, "".PadLeft(_logLevelPrefixes[5].Length));
        }

        private void constructTraceSources() {
            _traceSources = new Dictionary<string, List<ILogWriter>>();

            _traceSources.Add("CaldaTra", new List<ILogWriter>());
            _traceSources.Add("Assets", new List<ILogWriter>());
            _traceSources.Add("Input", new List<ILogWriter>());
            _traceSources.Add("Graphics", new List<ILogWriter>());
            _traceSources.Add("Serialization", new List<ILogWriter>());
            _traceSources.Add("TypeManifest", new List<ILogWriter>());
            _traceSources.Add("AssetManifest", new List<ILogWriter>());
            _traceSources.Add("Components", new List<ILogWriter>());
            _traceSources.Add("UI", new List<ILogWriter>());
            _traceSources.Add("Analytics", new List<ILogWriter>());
            _traceSources.Add("Animation", new List<ILogWriter>());
            _traceSources.Add("SceneManagement", new List<ILogWriter>());
            _traceSources.Add("AdManager", new List<ILogWriter>());
            _traceSources.Add("AssetPackCache", new List<ILogWriter>());
            _traceSources.Add(Log.LogSource_All, new List<ILogWriter>());
        }



        /********************************/

        public void AddLogWriter(ILogWriter writer) {
            // The writer is initialized before it is listed, so it is never handed a message
            // first; adding the same writer twice makes it receive each message twice.
            writer.Initialize(this);
            _traceSources[LogSource_All].Add(writer);
        }

        public void AddLogWriter(ILogWriter writer, string source) {
            writer.Initialize(this);
            // Indexer lookup: source must be one of the names from constructTraceSources,
            // otherwise KeyNotFoundException is thrown after Initialize has already run.
            _traceSources[source].Add(writer);
        }


        /// <summary>
        /// Each convenience overload fixes the level and, when no source is given, uses the default
        /// source, then forwards to LogLineSource; the overloads without args pass null so the
        /// message is not treated as a format string.
        /// </summary>
        public void LogSuperVerbose(string message) { LogSuperVerboseSource(message, _defaultSourceName, null); }
        public void LogSuperVerbose(string message, params object[] args) { LogSuperVerboseSource(message, _defaultSourceName, args); }

        public void LogSuperVerboseSource(string message, string tracesource) { LogSuperVerboseSource(message, tracesource, null); }
        public void LogSuperVerboseSource(string message, string tracesource, params object[] args) {
            LogLineSource(message, (int)LogLevel.SuperVerbose, tracesource, args);
        }

        public void LogVerbose(string message) { LogVerboseSource(message, _defaultSourceName, null); }
        public void LogVerbose(string message, params object[] args) { LogVerboseSource(message, _defaultSourceName, args); }

        public void LogVerboseSource(string message, string tracesource) { LogVerboseSource(message, tracesource, null); }
        public void LogVerboseSource(string message, string tracesource, params object[] args) {
            LogLineSource(message, (int)LogLevel.Verbose, tracesource, args);
        }

        public void LogInfo(string message) { LogInfoSource(message, _defaultSourceName, null); }
        public void LogInfo(string message, params object[] args) { LogInfoSource(message, _defaultSourceName, args); }

        public void LogInfoSource(string message, string tracesource) { LogInfoSource(message, tracesource, null); }
        public void LogInfoSource(string message, string tracesource, params object[] args) {
            LogLineSource(message, (int)LogLevel.Info, tracesource, args);
        }

        public void LogWarning(string message) { LogWarningSource(message, _defaultSourceName, null); }
        public void LogWarning(string message, params object[] args) { LogWarningSource(message, _defaultSourceName, args); }

        public void LogWarningSource(string message, string tracesource) { LogWarningSource(message, tracesource, null); }
        public void LogWarningSource(string message, string tracesource, params object[] args) {
            LogLineSource(message, (int)LogLevel.Warning, tracesource, args);
        }

        public void LogError(string message) { LogErrorSource(message, _defaultSourceName, null); }
        public void LogError(string message, params object[] args) { LogErrorSource(message, _defaultSourceName, args); }

        public void LogErrorSource(string message, string tracesource) { LogErrorSource(message, tracesource, null); }
        public void LogErrorSource(string message, string tracesource, params object[] args) {
            LogLineSource(message, (int)LogLevel.Error, tracesource, args);
        }

        public void LogCritical(string message) { LogCriticalSource(message, _defaultSourceName, null); }
        public void LogCritical(string message, params object[] args) { LogCriticalSource(message, _defaultSourceName, args); }

        public void LogCriticalSource(string message, string tracesource) { LogCriticalSource(message, tracesource, null); }
        public void LogCriticalSource(string message, string tracesource, params object[] args) {
            LogLineSource(message, (int)LogLevel.Critical, tracesource, args);
        }


        public void LogLine(string message, LogLevel level) { LogLine(message, (int)level); }
        public void LogLine(string message, int level) { LogLineSource(message, level, _defaultSourceName, null); }
        public void LogLine(string message, LogLevel level, params object[] args) { LogLine(message, (int)level, args); }
        public void LogLine(string message, int level, params object[] args) { LogLineSource(message, level, _defaultSourceName, args); }
        public void LogLineSource(string message, int level, string tracesource) { LogLineSource(message, level, tracesource, null); }
        public void LogLineSource(string message, int level, string tracesource, params object[] args) {
            // Filtering happens before formatting, so suppressed messages cost no String.Format
            // work.
            if (level > (int)CurrentLogLevel) { return; }

            string outmsg = string.Empty;
            // A non-null args array, even an empty one, turns message into a composite format
            // string, so literal braces in it must be doubled.
            if (args == null) {
                outmsg = message;
            } else {
                outmsg = String.Format(message, args);
            }
            
            LogMessage msg = new LogMessage();
            msg.Message = outmsg;
            msg.Source = tracesource;
            msg.Level = level;
            // Local time, later rendered with the invariant culture by FormatMessage.
            msg.Time = DateTime.Now;

            // A source with no entry is skipped silently here; the message still reaches the
            // LogSource_All writers below.
            if (_traceSources.TryGetValue(tracesource, out List<ILogWriter> writers)) {
                for (int i = 0; i < writers.Count; i++) {
                    ILogWriter writer = writers[i];
                    writer.WriteMessage(msg);
                }
            }

            if (_traceSources.TryGetValue(LogSource_All, out writers)) {
                for (int i = 0; i < writers.Count; i++) {
                    ILogWriter writer = writers[i];
                    writer.WriteMessage(msg);
                }
            }
        }


        /********************************/

        public string FormatMessage(LogMessage message) {
            string tracesourceStr = string.Format(_tracesourceFormat, GameName, message.Source);
            string tracesourcePadding = "".PadLeft(tracesourceStr.Length);
            // The header is time, then trace source, then level prefix, e.g.
            // 13:05:09:123456-(SE)-(Input)-Info: followed by the message text.
            string tmp = message.Time.ToString(_timeFormat, CultureInfo.InvariantCulture) + tracesourceStr + _logLevelPrefixes[message.Level] + message.Message;

            // Splits only on Environment.NewLine, so where that is CR LF, a bare LF in the message
            // does not start a padded continuation line.
            string[] split = tmp.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            _formatBuilder.Clear();
            // Split always yields at least one element, even for an empty message, so the first
            // line is always present.
            _formatBuilder.AppendLine(split[0]);

            // The total width equals the header width, so continuation text starts under the first
            // line's message; the order of the pieces does not matter since all are spaces.
            string padding = _logLevelMultilinePadding[message.Level] + _timePadding + tracesourcePadding;
            for (int i = 1; i < split.Length; i++) {
                _formatBuilder.AppendLine(padding + split[i]);
            }

            int envLength = Environment.NewLine.Length;
            // Drops the newline added by the last AppendLine so the result has no trailing line
            // break; at least one AppendLine always ran, so the length cannot go negative.
            _formatBuilder.Remove(_formatBuilder.Length - envLength, envLength); 
            return _formatBuilder.ToString();
        }



        /********************************/
    }
}
