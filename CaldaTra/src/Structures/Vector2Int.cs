using System;

namespace CaldaTra.Structures
{
    /// <summary>
    /// Integer grid position, used as a tile key. Y grows upwards, so Up is (0, 1).
    /// </summary>
    public struct Vector2Int : IEquatable<Vector2Int>
    {
        public static readonly Vector2Int Up = new Vector2Int(0, 1);
        public static readonly Vector2Int Down = new Vector2Int(0, -1);
        public static readonly Vector2Int Left = new Vector2Int(-1, 0);
        public static readonly Vector2Int Right = new Vector2Int(1, 0);

        public int X;
        public int Y;

        public Vector2Int(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static Vector2Int operator +(Vector2Int a, Vector2Int b)
        {
            // Sums are unchecked unless the build enables overflow checks, so int.MaxValue + 1
            // wraps to int.MinValue.
            return new Vector2Int(a.X + b.X, a.Y + b.Y);
        }

        public bool Equals(Vector2Int other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2Int other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Matches Equals, so equal positions hash alike. HashCode.Combine is seeded per
            // process, so the hash must not be stored.
            return HashCode.Combine(X, Y);
        }

        public override string ToString()
        {
            return $"({X},{Y})";
        }
    }
}
