/*
 * Hands out sequential long ids from a per-instance counter that starts at 0. NO_ID (-1) means no
 * id, and ValidId accepts anything above it.
 */
namespace CaldaTra.Engine
{
    public class IDManager
    {
        public const long NO_ID = -1;
        private long _currentId;

        public IDManager()
        {
            _currentId = 0;
        }

        public long RequestId()
        {
            long toRet = _currentId;
            _currentId++;
            return toRet;
        }

        /// <summary>
        /// Ids are contiguous: after RequestId returns 0, RequestIds(2) gives 1 and 2.
        /// </summary>
        public long[] RequestIds(int count)
        {
            long[] toRet = new long[count];
            for(int i = 0; i < count; i++)
            {
                toRet[i] = _currentId;
                _currentId++;
            }
            return toRet;
        }

        public static bool ValidId(long id)
        {
            return id > NO_ID;
        }
    }
}
