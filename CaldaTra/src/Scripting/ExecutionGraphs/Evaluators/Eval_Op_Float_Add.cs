/*
 * Defines a two-input node that adds a Left and a Right float and offers the sum as its single
 * output. Both inputs are wired through SetInput, either by the four-argument constructor or
 * later. Typed reads pass through EvaluatorHelper with this node. Each call to GetOutputValueBase
 * pulls both inputs again, so the sum always reflects the current upstream values.
 */
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{

    [ProtoBuf.ProtoContract]
    public class Eval_Op_Float_Add : IExecGraphNode
    {

        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// Two null placeholders so that slots 0 and 1 exist before wiring. The Left and Right
        /// accessors index them directly.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; } = new List<IExecGraphNodeInput>() { null!,null! };
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
        {
            new MetaExecGraphNodeInput("Left", typeof(float), 0),
            new MetaExecGraphNodeInput("Right", typeof(float), 1),
        };
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
        {
            new MetaExecGraphNodeOutput("Result", typeof(float), 0),
        };

        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Both accessors yield null while unwired, so both slots must be set before evaluation.
        /// </summary>
        public IExecGraphNodeInput<float> Left => (IExecGraphNodeInput<float>)AllWiredInputs[0];
        public IExecGraphNodeInput<float> Right => (IExecGraphNodeInput<float>)AllWiredInputs[1];

        public Eval_Op_Float_Add()
        {
        }

        public Eval_Op_Float_Add(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            // Left is always slot 0 and Right slot 1, matching the order of META_INPUTS_STATIC.
            SetInput(leftNode, leftIndex, 0); // set Left input as data from the node output
            SetInput(rightNode, rightIndex, 1); // set Right input as data from the node output
        }
        public object? GetOutputValueBase(uint index, RootScriptingContext context)
        {
            var left = Left.GetValue(context);
            var right = Right.GetValue(context);

            // The index is ignored, so any index returns the sum. Overflow saturates instead of
            // throwing: float.MaxValue + float.MaxValue is positive infinity.
            return left + right;
        }
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);
        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
