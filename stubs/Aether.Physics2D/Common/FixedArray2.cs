// Stand-in for tainicom.Aether.Physics2D.Common.FixedArray2<T>: two values read by index,
// written from the engine's callers (contact points, point states).
namespace tainicom.Aether.Physics2D.Common
{
    /// <summary>
    /// A value holding exactly two items of <typeparamref name="T"/>.
    /// </summary>
    public struct FixedArray2<T>
    {
        private T value0;
        private T value1;

        public T this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return value0;
                    case 1:
                        return value1;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        value0 = value;
                        break;
                    case 1:
                        value1 = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }
    }
}
