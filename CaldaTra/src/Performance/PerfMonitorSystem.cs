/*
 * Registers context and scenario names under increasing numeric ids and turns lists of timed calls
 * into text reports. StopMonitoringFrame folds each context id's per-frame list into one
 * min/average/max aggregate, which PrintFrames and LastFrameTimedEntries expose until the next
 * stop. PrintScenario reads a scenario's flat call record and its ordered start/end events to
 * print call counts per argument pair, per-context aggregates and an indented call trace. Names
 * are resolved back through the id-to-name maps, so the ids stored in those lists need to come
 * from RegisterContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Performance
{
    public class PerfMonitorSystem : IPerfMonitorSystem
    {
        /// <summary>
        /// Ids start at 1 and grow by one per new name; each name is kept in both directions so
        /// lookups work either way.
        /// </summary>
        private uint nextContextId = 1;
        private Dictionary<string, uint> nameToContextIds = new Dictionary<string, uint>();
        private Dictionary<uint, string> contextIdsToName = new Dictionary<uint, string>();
        private Stack<PerformanceTimeMarker> nestedContexts = new Stack<PerformanceTimeMarker>();

        private uint nextScenarioId = 1;
        private Dictionary<string, uint> nameToScenarioIds = new Dictionary<string, uint>();
        private Dictionary<uint, string> scenarioIdsToName = new Dictionary<uint, string>();

        /// <summary>
        /// Per context id, the timed calls of the current frame; StopMonitoringFrame empties each
        /// list but keeps its key.
        /// </summary>
        private Dictionary<uint, List<TimedEventEntry>> flattenedFrameList = new Dictionary<uint, List<TimedEventEntry>>();

        /// <summary>
        /// Per scenario id, every timed call in one flat list, used for the counts and aggregates
        /// in PrintScenario.
        /// </summary>
        private Dictionary<uint, List<TimedEventEntry>> methodCallRecordPerScenario = new Dictionary<uint, List<TimedEventEntry>>();
        /// <summary>
        /// Per scenario id, the same calls as ordered events, where Item1 false is a start and true
        /// an end, used for the indented trace.
        /// </summary>
        private Dictionary<uint, List<Tuple<bool, TimedEventEntry>>> fullNestedMethodTreePerScenario = new Dictionary<uint, List<Tuple<bool, TimedEventEntry>>>();

        private List<uint> activeScenarios = new List<uint>();

        /// <summary>
        /// Rebuilt on each StopMonitoringFrame; LastFrameTimedEntries returns this same list, so a
        /// caller holding it sees it change on the next stop.
        /// </summary>
        private List<ReportAggragatedTimeEntry> singleFrameReport = new List<ReportAggragatedTimeEntry>();

        public List<ReportAggragatedTimeEntry> LastFrameTimedEntries => singleFrameReport;

        public void Initialize(ISystemProvider provider)
        {
        }

        public void PostInitialize(ISystemProvider provider)
        {
        }

        public void MethodStart(uint contextId)
        {
        }

        public void MethodStart(uint contextId, object a)
        {
        }

        public void MethodStart(uint contextId, object a, object b)
        {
        }

        public void MethodEnd(uint contextId)
        {
        }

        /// <summary>
        /// Registering a name again returns its first id, e.g. "Update" gets 1, "Draw" 2, and
        /// "Update" again 1; the counter only advances for new names.
        /// </summary>
        public uint RegisterContext(string contextName)
        {
            if (nameToContextIds.TryGetValue(contextName, out uint existingId))
            {
                return existingId;
            }

            uint newId = nextContextId;
            nameToContextIds[contextName] = newId;
            contextIdsToName[newId] = contextName;
            nextContextId++;
            return newId;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id that was never registered.
        /// </summary>
        public string NameForContext(uint contextId)
        {
            return contextIdsToName[contextId];
        }

        /// <summary>
        /// Works like RegisterContext with its own counter, and also creates the two empty record
        /// lists so PrintScenario finds both for any registered id.
        /// </summary>
        public uint RegisterMonitoringScenario(string scenarioName)
        {
            if (nameToScenarioIds.TryGetValue(scenarioName, out uint existingId))
            {
                return existingId;
            }

            uint newId = nextScenarioId;
            nameToScenarioIds[scenarioName] = newId;
            scenarioIdsToName[newId] = scenarioName;
            nextScenarioId++;

            if (methodCallRecordPerScenario.ContainsKey(newId) == false)
            {
                methodCallRecordPerScenario.Add(newId, new List<TimedEventEntry>());
            }

            if (fullNestedMethodTreePerScenario.ContainsKey(newId) == false)
            {
                fullNestedMethodTreePerScenario.Add(newId, new List<Tuple<bool, TimedEventEntry>>());
            }
            return newId;
        }

        public void StartMonitoringFrame()
        {
        }

        /// <summary>
        /// Each id's list is copied into a ReportAggragatedTimeEntry before it is cleared, so the
        /// report keeps its data; clearing values while looping over Keys is allowed because no key
        /// is added or removed. An id whose list is already empty still yields an entry with
        /// Count:0.
        /// </summary>
        public void StopMonitoringFrame()
        {
            singleFrameReport.Clear();

            foreach (uint eventId in flattenedFrameList.Keys)
            {
                List<TimedEventEntry> all_timed_entries_for_this_id = flattenedFrameList[eventId];
                singleFrameReport.Add(new ReportAggragatedTimeEntry(eventId, all_timed_entries_for_this_id));
                flattenedFrameList[eventId].Clear();
            }
        }

        public void StartMonitoringScenario(uint scenarioId)
        {
        }

        public void StopMonitoringScenario(uint scenarioId)
        {
        }

        public string PrintFrames()
        {
            StringBuilder builder = new StringBuilder();

            foreach (ReportAggragatedTimeEntry report in singleFrameReport)
            {
                // Times are divided by 1000, so a 250 ms maximum prints as 0.250000; each line
                // reads name [min,avg,max] Count:n.
                builder.AppendLine($"{NameForContext(report.EventId)} [{report.MinimumTimeSpentInMs / 1000.0f:0.000000},{report.AverageTimeSpentInMs / 1000.0f:0.000000},{report.MaximumTimeSpentInMs / 1000.0f:0.000000}] Count:{report.NumberOfEvents}");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Dictionary key for counting calls by context id together with both recorded arguments.
        /// </summary>
        private struct EntryKey
        {
            public uint EntryId { get; set; }
            public object A { get; set; }
            public object B { get; set; }

            public EntryKey(uint entryId, object a, object b)
            {
                EntryId = entryId;
                A = a;
                B = b;
            }

            public override bool Equals(object obj)
            {
                if (obj is EntryKey other)
                {
                    // A and B are compared with object.Equals, so two boxed values that are equal
                    // count as the same key.
                    return EntryId.Equals(other.EntryId) && object.Equals(A, other.A) && object.Equals(B, other.B);
                }

                return false;
            }

            /// <summary>
            /// EntryId is left out of the hash, so keys differing only in it share a hash code
            /// while Equals still tells them apart; null arguments add 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 17;
                    hash = hash * 23 + (A == null ? 0 : A.GetHashCode());
                    hash = hash * 23 + (B == null ? 0 : B.GetHashCode());
                    return hash;
                }
            }
        }

        public string PrintScenario(uint scenarioId)
        {
            StringBuilder builder = new StringBuilder();

            // Any exception inside, such as KeyNotFoundException for an unregistered scenario id,
            // is swallowed and "ERROR" is returned instead of a partial report.
            try
            {
                List<TimedEventEntry> scenarioRecord = methodCallRecordPerScenario[scenarioId];

                // Counts calls per distinct (context id, A, B); Load(1) twice and Load(2) once
                // give two keys with counts 2 and 1.
                Dictionary<EntryKey, int> my_counter = new Dictionary<EntryKey, int>();

                foreach (TimedEventEntry entry in scenarioRecord)
                {
                    EntryKey key = new EntryKey(entry.EventId, entry.A, entry.B);

                    if (my_counter.TryGetValue(key, out int countFound) == false)
                    {
                        countFound = 0;
                    }
                    countFound++;
                    my_counter[key] = countFound;
                }

                builder.AppendLine("Perf For Scenario " + scenarioIdsToName[scenarioId]);

                // Groups the same record by context id alone, ignoring arguments, for the
                // min/average/max section.
                Dictionary<uint, List<TimedEventEntry>> entriesByEventId = new Dictionary<uint, List<TimedEventEntry>>();

                foreach (TimedEventEntry entry in scenarioRecord)
                {
                    if (entriesByEventId.TryGetValue(entry.EventId, out List<TimedEventEntry> list) == false)
                    {
                        list = new List<TimedEventEntry>();
                        entriesByEventId[entry.EventId] = list;
                    }

                    list.Add(entry);
                }

                foreach (var mycounts in my_counter)
                {
                    StringBuilder parameter_builder = new StringBuilder();
                    parameter_builder.Append(":[");
                    parameter_builder.Append(mycounts.Key.A == null ? "null," : mycounts.Key.A.ToString() + ",");
                    parameter_builder.Append(mycounts.Key.B == null ? "null," : mycounts.Key.B.ToString() + ",");

                    builder.AppendLine($"Method {contextIdsToName[mycounts.Key.EntryId]}{parameter_builder.ToString()} was called {mycounts.Value} times");
                }

                // aggregation for method
                builder.AppendLine("Aggregation: ");

                foreach (uint key in entriesByEventId.Keys)
                {
                    List<TimedEventEntry> all_timed_entries_for_this_id = entriesByEventId[key];
                    ReportAggragatedTimeEntry timeDeclaration = new ReportAggragatedTimeEntry(key, all_timed_entries_for_this_id);
                    // Same line format and seconds conversion as PrintFrames.
                    builder.AppendLine($"{NameForContext(timeDeclaration.EventId)} [{timeDeclaration.MinimumTimeSpentInMs / 1000.0f:0.000000},{timeDeclaration.AverageTimeSpentInMs / 1000.0f:0.000000},{timeDeclaration.MaximumTimeSpentInMs / 1000.0f:0.000000}] Count:{timeDeclaration.NumberOfEvents}");
                }

                builder.AppendLine("Full Nested Method Trace");
                var nestedEntireTree = fullNestedMethodTreePerScenario[scenarioId];
                StringBuilder hierarchyBuilder = new StringBuilder();

                // A start adds "--" before printing and an end removes it after printing, so for
                // start A, start B, end B, end A the prefixes are "--", "----", "----", "--", and
                // each end lines up with its start.
                foreach (var event_item in nestedEntireTree)
                {
                    if (event_item.Item1 == false)
                    {
                        hierarchyBuilder.Append("--");
                    }

                    uint id = event_item.Item2.EventId;
                    object a_entry = event_item.Item2.A;
                    object b_entry = event_item.Item2.B;

                    builder.Append(hierarchyBuilder.ToString());
                    if (event_item.Item1)
                    {
                        // Elapsed milliseconds divided by 1000 print as seconds; null arguments
                        // print as the word null.
                        builder.AppendLine($"Call {contextIdsToName[id]} {"End"} ({event_item.Item2.ElapsedMilliseconds / 1000.0f}) : {(a_entry == null ? "null" : a_entry.ToString())} {(b_entry == null ? "null" : b_entry.ToString())}");
                    }
                    else
                    {
                        builder.AppendLine($"Call {contextIdsToName[id]} {"Start"} : {(a_entry == null ? "null" : a_entry.ToString())} {(b_entry == null ? "null" : b_entry.ToString())}");
                    }

                    if (event_item.Item1)
                    {
                        // An end with no earlier start leaves nothing to remove, so Remove throws
                        // and the catch returns "ERROR".
                        hierarchyBuilder.Remove(hierarchyBuilder.Length - 2, 2);
                    }
                }

                return builder.ToString();
            }
            catch (Exception)
            {
            }

            return "ERROR";
        }
    }
}
