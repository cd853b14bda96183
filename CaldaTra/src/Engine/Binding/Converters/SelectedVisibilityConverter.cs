/*
 * Shows a view when the bound boolean is true and hides it when false, one-way only.
 */
using System;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding.Converters
{
    public class SelectedVisibilityConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            bool value = (bool)source;
            if (value)
            {
                // The enum is cast to int, so the target receives a boxed int rather than a boxed
                // ViewVisibility.
                return (int)ViewVisibility.Visible;
            }
            else
            {
                return (int)ViewVisibility.Hidden;
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            throw new NotImplementedException();
        }
    }
}
