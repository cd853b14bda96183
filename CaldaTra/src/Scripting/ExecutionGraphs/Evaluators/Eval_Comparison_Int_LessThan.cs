/*
 * Graph node that reports, as its sole bool output, whether a left int is strictly less than a
 * right int. The two inputs occupy slots 0 and 1 of AllWiredInputs and must both be wired before
 * evaluation. Typed reads are routed through EvaluatorHelper with this node, and
 * GetOutputValueBase does the comparison.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Int_LessThan : IExecGraphNode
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
        /// While unwired, this yields null, and GetOutputValueBase then throws
        /// NullReferenceException when calling GetValue.
        /// </summary>
        public IExecGraphNodeInput<int> Left { get { return (IExecGraphNodeInput<int>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<int> Right { get { return (IExecGraphNodeInput<int>)AllWiredInputs[1]; } }

        /// <summary>
        /// Leaves both slots null until SetInput fills them.
        /// </summary>
        public Eval_Comparison_Int_LessThan()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        public Eval_Comparison_Int_LessThan(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// The index is ignored. -3 &lt; 2 gives true, and 2 &lt; 2 gives false.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            int valLeft = Left.GetValue(context);
            int valRight = Right.GetValue(context);

            return valLeft < valRight;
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
