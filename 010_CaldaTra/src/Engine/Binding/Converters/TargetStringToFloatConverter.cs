using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class TargetStringToFloatConverter : IDataConverter
    {
        /// <summary>
        /// Null becomes an empty string; a boxed double or int throws on the float cast.
        /// </summary>
        public object ConvertFromSourceToTarget(object source)
        {
            if(source == null)
            {
                return "";
            }
            else
            {
                return ((float)source).ToString();
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // Throws unless the target is a boxed float, so the null fallback below is never
            // reached.
            var newfloat = (float)target;
            return target?.ToString() ?? "";
        }
    }
}
