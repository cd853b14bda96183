/*
 * Passes a bool through unchanged in both directions by unboxing it and returning the same value;
 * the final else branches are never reached, since a bool is always true or false.
 */
using CaldaTra.Engine.Binding.Converters;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class SourceBoolTargetBoolConverter : IDataConverter
    {
        public object ConvertFromSourceToTarget(object source)
        {
            bool source_bool = (bool)source;

            if(source_bool == true)
            {
                return true;
            }
            else if(source_bool == false)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            bool target_bool = (bool)target;

            if (target_bool)
            {
                return true;
            }
            else if (!target_bool)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
