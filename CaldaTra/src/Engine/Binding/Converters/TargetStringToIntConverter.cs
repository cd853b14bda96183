/*
 * Shows an int as text and reads text back as an int, with a null source shown as empty text.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class TargetStringToIntConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            if (source == null)
            {
                return "";
            }
            else
            {
                // The unboxing cast needs a boxed int exactly; a boxed long or float throws
                // InvalidCastException.
                return ((int)source).ToString();
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // Null or text that does not parse as an int becomes 0.
            int.TryParse(target?.ToString(), out var newint);
            return newint;
        }
    }
}
