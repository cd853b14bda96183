/*
 * Pairs a context id and two call arguments with a Stopwatch for one open call; Stopwatch is a
 * class, so copies of this struct share one timer.
 */
using System.Diagnostics;

namespace CaldaTra.Performance
{
    /// <summary>
    /// Structure to store timing information
    /// </summary>
    public struct PerformanceTimeMarker
    {
        public uint MarkerId;
        public Stopwatch Stopwatch;
        public object ArgA;
        public object ArgB;

        public PerformanceTimeMarker(uint markerId, Stopwatch stopwatch, object argA, object argB)
        {
            MarkerId = markerId;
            Stopwatch = stopwatch;
            ArgA = argA;
            ArgB = argB;
        }
    }
}
