/*
 * Declares the nodes of a script execution graph and the inputs wired between them. Each wired
 * input names exactly one node and one output index on it. SetInput connects that node's output to
 * one of this node's input slots, and ClearInput empties a slot. Output values are read per
 * RootScriptingContext, either as object or as T.
 */
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    public interface IExecGraphNode
    {
        MetaExecGraphNodeInput[] META_Inputs { get; }
        MetaExecGraphNodeOutput[] META_Outputs { get; }
        uint NodeId { get; set; }

        List<IExecGraphNodeInput> AllWiredInputs { get; }

        void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex);

        void ClearInput(uint inputIndex);

        object GetOutputValueBase(uint index, RootScriptingContext context);

        T GetOutputValue<T>(uint index, RootScriptingContext context);
    }

    public interface IExecGraphNodeInput
    {
        IExecGraphNode Node { get; }
        Type OutputType { get; }
        uint OutputIndex { get; }
    }

    /// <summary>
    /// Covariant in T, so a typed input can be used as an input of a less derived type.
    /// </summary>
    public interface IExecGraphNodeInput<out T> : IExecGraphNodeInput
    {
        T GetValue(RootScriptingContext context);
    }
}
