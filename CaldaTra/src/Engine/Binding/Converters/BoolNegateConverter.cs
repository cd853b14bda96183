/*
 * Inverts a boolean in both directions, so converting back undoes converting forward; the unboxing
 * cast throws InvalidCastException for a non-bool and NullReferenceException for null.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class BoolNegateConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            bool value = (bool)source;
            return !value;
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            bool value = (bool)target;
            return !value;
        }
    }
}
