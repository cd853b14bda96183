/*
 * Formats a float source as text with a composite format string and parses text back into a float.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class SourceFloatTargetStringConverter : IDataConverter
    {
        string formatstring;

        /// <summary>
        /// The default keeps one decimal place, e.g. 3.14159f becomes 3.1.
        /// </summary>
        public SourceFloatTargetStringConverter(string newformat = "{0:0.0}")
        {
            formatstring = newformat;
        }
        
        public object ConvertFromSourceToTarget(object source)
        {
            return string.Format(formatstring, source);
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // float.Parse uses the current culture and throws on null or non-numeric text.
            return float.Parse((string)target);
        }
    }
}
