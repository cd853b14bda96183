/*
 * Adapts two kinds of constant evaluator to IGenericValueAccessor<T>, so a generic property editor
 * can read and write the literal each one holds. Each accessor keeps the evaluator it was built
 * with and forwards GetValue and SetValue straight to that evaluator's constant property. A read
 * returns the evaluator's current constant, because nothing is cached here.
 */
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors
{
    public class ConstantEvaluatorAccessor<T> : IGenericValueAccessor<T>
    {
        private ConstantEvaluator<T> evaluator;

        public ConstantEvaluatorAccessor(ConstantEvaluator<T> evaluator)
        {
            this.evaluator = evaluator;
        }
        
        public T GetValue()
        {
            return evaluator.Constant;
        }
        
        public void SetValue(T value)
        {
            evaluator.Constant = value;
        }
    }

    public class Eval_ConstantAccessor<T> : IGenericValueAccessor<T>
    {
        private Eval_Constant<T> evaluator;

        public Eval_ConstantAccessor(Eval_Constant<T> evaluator)
        {
            this.evaluator = evaluator;
        }

        public T GetValue()
        {
            return evaluator.ConstantValue;
        }

        public void SetValue(T value)
        {
            evaluator.ConstantValue = value;
        }
    }
}
