using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class TargetStringToIntConverter : IDataConverter
    {
        /// <summary>
        /// Null becomes an empty string; any other non-int throws on the cast.
        /// </summary>
        public object ConvertFromSourceToTarget(object source)
        {
            if (source == null)
            {
                return "";
            }
            else
            {
                // Uses the current culture's formatting.
                return ((int)source).ToString();
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // Throws unless the target is a boxed int, so a null target throws before the null
            // check below.
            var newint = (int)target;
            return target?.ToString() ?? "";
        }
    }
}
