/*
 * Graph node that reports, as its one bool output, whether a left float is strictly greater than a
 * right float. The inputs live in slots 0 and 1 of AllWiredInputs and are read through the Left
 * and Right casts. Both must be wired before evaluation. GetOutputValue passes this node to
 * EvaluatorHelper, and GetOutputValueBase computes the result.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Float_GreaterThan : IExecGraphNode
    {
        [ProtoMember(1)]
        public uint NodeId { get; set; }
        /// <summary>
        /// Unlike NodeId, this list has no ProtoMember mark. It starts as two null slots.
        /// </summary>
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

        public IExecGraphNodeInput<float> Left { get { return (IExecGraphNodeInput<float>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<float> Right { get { return (IExecGraphNodeInput<float>)AllWiredInputs[1]; } }

        public Eval_Comparison_Float_GreaterThan()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        /// <summary>
        /// The parameterless constructor runs first, so the slots exist before wiring.
        /// </summary>
        public Eval_Comparison_Float_GreaterThan(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// Both inputs are read for any index. Equal values, such as 2.5f and 2.5f, give false, and
        /// a NaN on either side also gives false.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            float valLeft = Left.GetValue(context);
            float valRight = Right.GetValue(context);

            return valLeft > valRight;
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
