/*
 * Summarizes one context id's timed calls into count, minimum, maximum and average milliseconds,
 * keeping its own copy of the entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Performance
{
    public struct ReportAggragatedTimeEntry
    {
        public uint EventId;
        
        public float MinimumTimeSpentInMs;
        public float MaximumTimeSpentInMs;
        public float AverageTimeSpentInMs;

        public int NumberOfEvents;

        public List<TimedEventEntry> AllEntries;

        public ReportAggragatedTimeEntry(uint eventId, List<TimedEventEntry> allTimedEntriesForThisEvent)
        {
            EventId = eventId;

            // Copying lets the caller clear its list afterwards, as StopMonitoringFrame does,
            // without emptying AllEntries.
            AllEntries = new List<TimedEventEntry>(allTimedEntriesForThisEvent);

            NumberOfEvents = AllEntries.Count;
            MinimumTimeSpentInMs = float.MaxValue;
            MaximumTimeSpentInMs = float.MinValue;
            AverageTimeSpentInMs = 0;

            // For 2, 4 and 9 ms this gives min 2, max 9 and a sum of 15, averaged to 5 below.
            for (int i = 0; i < NumberOfEvents; i++)
            {
                TimedEventEntry entry = AllEntries[i];
                MinimumTimeSpentInMs = Math.Min(MinimumTimeSpentInMs, entry.ElapsedMilliseconds);
                MaximumTimeSpentInMs = Math.Max(MaximumTimeSpentInMs, entry.ElapsedMilliseconds);
                AverageTimeSpentInMs += entry.ElapsedMilliseconds;
            }

            // With no entries this is 0/0 and the average is NaN, while min and max keep
            // float.MaxValue and float.MinValue.
            AverageTimeSpentInMs /= AllEntries.Count;
        }
    }
}
