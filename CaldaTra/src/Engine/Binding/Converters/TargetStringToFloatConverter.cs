/*
 * Shows a float as text and reads text back as a float, with a null source shown as empty text.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class TargetStringToFloatConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            if(source == null)
            {
                return "";
            }
            else
            {
                // The unboxing cast needs a boxed float exactly; a boxed double or int throws
                // InvalidCastException.
                return ((float)source).ToString();
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // Null or text that does not parse as a float becomes 0.
            float.TryParse(target?.ToString(), out var newfloat);
            return newfloat;
        }
    }
}
