/*
 * One-way display conversion of any value to text through ToString, with null shown as the literal
 * {null}; converting back throws NotImplementedException.
 */
using System;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class PropertyValueSourceToTargetStringConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            if (source == null)
            {
                return "{null}";
            }

            return source.ToString();
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            throw new NotImplementedException();
        }
    }
}
