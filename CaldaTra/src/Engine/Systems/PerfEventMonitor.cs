/*
 * Groups an event name, its Stopwatch and its UTC start time. A copy of the struct refers to the
 * same Stopwatch.
 */
using System.Diagnostics;

namespace CaldaTra.Engine.Systems
{

    public struct PerfEventMonitor
    {
        public Stopwatch Timer;
        public string EventName;
        public System.DateTime UTCStartTime;
    }
}
