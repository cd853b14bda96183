/*
 * Names the four unit direction vectors UP, DOWN, LEFT and RIGHT, with positive Y as UP, and turns
 * those names back into vectors.
 */
using CaldaTra.Engine.Binding.Converters;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class SourceVector2TargetStringConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            // Comparison is exact float equality, so (0, 0.999), diagonals and any non-unit vector
            // fall through to the text vector.
            if (((Vector2)source) == new Vector2(0, 1))
            {
                return "UP";
            }

            if (((Vector2)source) == new Vector2(0, -1))
            {
                return "DOWN";
            }

            if (((Vector2)source) == new Vector2(-1, 0))
            {
                return "LEFT";
            }

            if (((Vector2)source) == new Vector2(1, 0))
            {
                return "RIGHT";
            }

            return "vector";
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // Matching is ordinal and case-sensitive, so up is not recognized.
            if (((string)target) == "UP")
            {
                return new Vector2(0, 1);
            }
            if (((string)target) == "DOWN")
            {
                return new Vector2(0, -1);
            }
            if (((string)target) == "LEFT")
            {
                return new Vector2(-1, 0);
            }
            if (((string)target) == "RIGHT")
            {
                return new Vector2(1, 0);
            }

            // Any other string, including vector, comes back as UP, so (2, 3) round-trips to (0,
            // 1); a null target fails every comparison and also lands here.
            return new Vector2(0, 1);
        }
    }
}
