/*
 * The non-generic evaluator exposes its output type, its input types and an int indexer that gets
 * and sets IEvaluator slots. The generic form is covariant, so an IEvaluator<string> can be used
 * as an IEvaluator<object>.
 */
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using System;

namespace CaldaTra.Scripting.Evaluators
{
    public interface IEvaluator
    {
        Type META_OutputType { get; }
        Type[] META_InputTypes { get; }
        IEvaluator this[int index] { get; set; }
    }

    public interface IEvaluator<out T> : IEvaluator
    {
        T Evaluate(RootScriptingContext context);
        IEvaluator<T> MakeInstanceOf();

    }
}
