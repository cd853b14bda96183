/*
 * Evaluators that ignore the system provider and entity and return the value stored in TheValue: a
 * generic one for any type T, and an int one that implements IntEvaluator.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class ConstantEvaluator<T> : ValueEvaluator<T>
    {
        public T TheValue { get; set; }

        public T GetValue(ISystemProvider systemProvder, EntityBase entity)
        {
            return TheValue;
        }
    }
    /// <summary>
    /// Because this type implements IntEvaluator, it can be an operand of AdditionIntEvaluator,
    /// while the generic constant cannot.
    /// </summary>
    public class ConstantIntEvaluator : IntEvaluator
    {
        public int TheValue { get; set; }

        public int GetValue(ISystemProvider systemProvider, EntityBase entity)
        {
            return TheValue;
        }
    }
}
