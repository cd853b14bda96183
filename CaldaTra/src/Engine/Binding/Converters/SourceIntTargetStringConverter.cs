/*
 * Two-way conversion between int and text: ToString forward, and int.Parse back, which throws on
 * text that is not a whole number.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class SourceIntTargetStringConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            return source.ToString();
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            return int.Parse((string)target);
        }
    }
}
