/*
 * Graph node that checks two int inputs for equality and exposes the answer as a single bool
 * output. Left is slot 0 and Right is slot 1 of AllWiredInputs. Both must be wired through the
 * constructor or SetInput before evaluation. GetOutputValue passes this node to EvaluatorHelper,
 * while GetOutputValueBase does the comparison.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Int_Equals : IExecGraphNode
    {
        [ProtoMember(1)]
        public uint NodeId { get; set; }
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = [
           new("Left", typeof(int), 0),
           new("Right", typeof(int), 1),
        ];
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = [
           new("Result", typeof(bool), 0)
        ];

        /// <summary>
        /// Yields null if slot 0 is unwired, and throws InvalidCastException if it holds a non-int
        /// input.
        /// </summary>
        public IExecGraphNodeInput<int> Left { get { return (IExecGraphNodeInput<int>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<int> Right { get { return (IExecGraphNodeInput<int>)AllWiredInputs[1]; } }

        public Eval_Comparison_Int_Equals()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        /// <summary>
        /// Chains to this() so both null slots exist before SetInput fills them in order.
        /// </summary>
        public Eval_Comparison_Int_Equals(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// The index is ignored. Int equality is exact: 7 and 7 give true, 7 and -7 give false, and
        /// a comparison cannot overflow.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            int valLeft = Left.GetValue(context);
            int valRight = Right.GetValue(context);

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
