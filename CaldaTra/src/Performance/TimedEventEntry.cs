/*
 * One finished call: its context id, the milliseconds it took and the two arguments recorded with
 * it, which PerfMonitorSystem counts and aggregates.
 */
namespace CaldaTra.Performance
{
    public struct TimedEventEntry
    {
        public uint EventId;
        public long ElapsedMilliseconds;
        public object A;
        public object B;

        public TimedEventEntry(uint eventId, long elapsedMillis, object a, object b)
        {
            EventId = eventId;
            ElapsedMilliseconds = elapsedMillis;
            A = a;
            B = b;
        }
    }
}
