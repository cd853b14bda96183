/*
 * Graph node whose single bool output tells whether a left float is greater than or equal to a
 * right float. Left is slot 0 and Right is slot 1 of AllWiredInputs. Both slots are set by the
 * wiring constructor or SetInput and must be filled before a value is asked for. GetOutputValue
 * hands this node to EvaluatorHelper, and GetOutputValueBase does the comparison.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Float_GreaterThanEquals : IExecGraphNode
    {
        [ProtoMember(1)]
        public uint NodeId { get; set; }
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
        /// <summary>
        /// Static and shared by every instance, since META_Inputs returns this same array. The
        /// third value of each entry matches the slot that Left or Right reads.
        /// </summary>
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = [
           new("Left", typeof(float), 0),
           new("Right", typeof(float), 1),
        ];
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = [
           new("Result", typeof(bool), 0)
        ];

        public IExecGraphNodeInput<float> Left { get { return (IExecGraphNodeInput<float>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<float> Right { get { return (IExecGraphNodeInput<float>)AllWiredInputs[1]; } }

        public Eval_Comparison_Float_GreaterThanEquals()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        public Eval_Comparison_Float_GreaterThanEquals(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// 2.5f &gt;= 2.5f is true. If either side is NaN the result is false, so here the result
        /// is not the opposite of a less-than test on the same values.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            float valLeft = Left.GetValue(context);
            float valRight = Right.GetValue(context);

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
