/*
 * Adds the results of the two child evaluators A and B, passing each the same system provider and
 * entity; both must be set before GetValue is called, and either may itself be another addition.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class AdditionIntEvaluator : IntEvaluator
    {
        public IntEvaluator A { get; set; }
        public IntEvaluator B { get; set; }
        public int GetValue(ISystemProvider systemProvider, EntityBase entity)
        {
            return A.GetValue(systemProvider, entity) + B.GetValue(systemProvider, entity);
        }
    }
}
