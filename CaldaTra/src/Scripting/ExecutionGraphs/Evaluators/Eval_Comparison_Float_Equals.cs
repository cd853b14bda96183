/*
 * Graph node that tests two float inputs for equality and gives the answer as its single bool
 * output. Left sits in wiring slot 0 and Right in slot 1. Both slots must be wired, through the
 * wiring constructor or SetInput, before a value is read. Typed reads go through EvaluatorHelper,
 * which is handed this node, while GetOutputValueBase does the comparison itself.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Float_Equals : IExecGraphNode
    {
        [ProtoMember(1)]
        public uint NodeId { get; set; }
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = [
           new("Left", typeof(float), 0),
           new("Right", typeof(float), 1),
        ];
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = [
           new("Result", typeof(bool), 0)
        ];

        /// <summary>
        /// Yields null while slot 0 is unwired, and throws InvalidCastException if the slot holds
        /// an input that is not typed float.
        /// </summary>
        public IExecGraphNodeInput<float> Left { get { return (IExecGraphNodeInput<float>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<float> Right { get { return (IExecGraphNodeInput<float>)AllWiredInputs[1]; } }

        public Eval_Comparison_Float_Equals()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        /// <summary>
        /// Chains to this() so both slots exist before slot 0, then slot 1, is filled.
        /// </summary>
        public Eval_Comparison_Float_Equals(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// The index is ignored because there is only one output. IEEE rules apply: NaN == NaN is
        /// false, while 0.0f == -0.0f is true.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            float valLeft = Left.GetValue(context);
            float valRight = Right.GetValue(context);

            return valLeft == valRight;
        }

        public T GetOutputValue<T>(uint index, RootScriptingContext context)
        {
            return EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        }

        public void ClearInput(uint inputIndex)
        {
            EvaluatorHelper.ClearInputHelper(this, inputIndex);
        }

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
        {
            EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
        }
    }
}
