/*
 * Converts between Vector2 directions and labels for binding. The four axis unit vectors map to
 * "UP", "DOWN", "LEFT" and "RIGHT", and every other vector maps to "vector". Converting back maps
 * any other string to (0,1), so (0.5,0.5) round-trips to (0,1).
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding.Converters;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class SourceVector2TargetStringConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            // Unboxes the source, so a non-Vector2 source throws. The comparison is exact, so (0,
            // 0.999) falls through to "vector".
            if ((Vector2)source == new Vector2(0,1))
            {
                return "UP";
            }
            else if ((Vector2)source == new Vector2(0, -1))
            {
                return "DOWN";
            }
            else if ((Vector2)source == new Vector2(-1, 0))
            {
                return "LEFT";
            }
            else if ((Vector2)source == new Vector2(1, 0))
            {
                return "RIGHT";
            }
            else
            {
                return "vector";
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // A null target fails every comparison and gets the default.
            if ((string)target == "UP")
            {
                return new Vector2(0, 1);
            }
            else if ((string)target == "DOWN")
            {
                return new Vector2(0, -1);
            }
            else if ((string)target == "LEFT")
            {
                return new Vector2(-1, 0);
            }
            else if ((string)target == "RIGHT")
            {
                return new Vector2(1, 0);
            }
            else
            {
                // Unknown strings, including "vector", return the up vector.
                return new Vector2(0, 1);
            }
        }
    }
}
