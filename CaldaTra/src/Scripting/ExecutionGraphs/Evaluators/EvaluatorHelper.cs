/*
 * Holds the wiring and reading logic that every graph node here delegates to. SetInputHelper
 * checks a proposed link and stores it in the owning node's AllWiredInputs, ClearInputHelper
 * empties a slot, and GetOutputValueHelper casts a node's boxed output to the caller's type.
 */
using System;
using ProtoBuf;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    public static class EvaluatorHelper
    {
        public static void SetInputHelper(IExecGraphNode owningNode, IExecGraphNode node, uint outputIndex, uint inputIndex)
        {
            // Each rejection returns silently: an input index past META_Inputs, an output index
            // past the source's META_Outputs, or a node wired to itself. AllWiredInputs must hold
            // at least as many slots as META_Inputs, which the node constructors here ensure.
            if (inputIndex >= owningNode.META_Inputs.Length) return;
            if (outputIndex >= node.META_Outputs.Length) return;
            if (owningNode == node) return;
            
            MetaExecGraphNodeInput owningInput = owningNode.META_Inputs[inputIndex];
            MetaExecGraphNodeOutput newOutput = node.META_Outputs[outputIndex];
                        
            // The input's declared type must accept the output's declared type, so an input typed
            // float refuses a Vector3 output, while an ICollection<SensorResult> input accepts an
            // output declared with that type or with a type that implements it.
            if(!owningInput.Type.IsAssignableFrom(newOutput.Type))
            {
                return;
            }
            
            IExecGraphNodeInput existing = owningNode.AllWiredInputs[(int)inputIndex];
            if (existing != null)
            {
                // Wiring the same source and output index again keeps the existing link object.
                if (existing.Node == node && existing.OutputIndex == outputIndex) return;
            }
            
            // Builds an ExecGraphNodeInput<T> whose T is the input's declared type, found at run
            // time, and passes the source node and output index to its constructor.
            Type genType = typeof(ExecGraphNodeInput<>);
            Type constructedType = genType.MakeGenericType(new Type[] { owningInput.Type });
            
            IExecGraphNodeInput newGraph = (IExecGraphNodeInput)Activator.CreateInstance(
                constructedType,
                new object[] { node, outputIndex }
            );
            
            owningNode.AllWiredInputs[(int)inputIndex] = newGraph;
        }

        public static void ClearInputHelper(IExecGraphNode owningNode, uint inputIndex)
        {
            // Out-of-range indices are ignored, and a cleared slot makes typed accessors such as
            // Collection return null.
            if (inputIndex >= owningNode.META_Inputs.Length) return;

            owningNode.AllWiredInputs[(int)inputIndex] = null;
        }
        
        public static T GetOutputValueHelper<T>(IExecGraphNode owningNode, uint index, Scripting.ScriptingContexts.RootScriptingContext context)
        {
            // This is a plain cast, so a boxed float read as double throws InvalidCastException
            // and a null read as a value type throws NullReferenceException.
            return (T)owningNode.GetOutputValueBase(index, context);
        }
    }
}
