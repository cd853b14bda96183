/*
 * Reverse-only conversion that writes a target value back to the source as its ToString text; the
 * forward direction throws NotImplementedException.
 */
using System;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class PropertyValueTargetToSourceStringConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            throw new NotImplementedException();
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            // A null target throws NullReferenceException here.
            return target.ToString();
        }
    }
}
