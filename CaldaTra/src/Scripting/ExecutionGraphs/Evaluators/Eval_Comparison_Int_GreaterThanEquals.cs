/*
 * Graph node producing one bool output, true when a left int is greater than or equal to a right
 * int. Left and Right are slots 0 and 1 of AllWiredInputs, set by the wiring constructor or
 * SetInput. Both must be filled before evaluation. GetOutputValue hands this node to
 * EvaluatorHelper, and GetOutputValueBase computes the result.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Int_GreaterThanEquals : IExecGraphNode
    {
        [ProtoMember(1)]
        public uint NodeId { get; set; }
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
        /// <summary>
        /// Static and shared by every instance. The third value in each entry matches the slot that
        /// Left or Right reads.
        /// </summary>
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = [
           new("Left", typeof(int), 0),
           new("Right", typeof(int), 1),
        ];
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = [
           new("Result", typeof(bool), 0)
        ];

        public IExecGraphNodeInput<int> Left { get { return (IExecGraphNodeInput<int>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<int> Right { get { return (IExecGraphNodeInput<int>)AllWiredInputs[1]; } }

        public Eval_Comparison_Int_GreaterThanEquals()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        public Eval_Comparison_Int_GreaterThanEquals(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// 5 &gt;= 5 is true and 4 &gt;= 5 is false. For ints this is always the opposite of a
        /// less-than test on the same values.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            int valLeft = Left.GetValue(context);
            int valRight = Right.GetValue(context);

            return valLeft >= valRight;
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
