/*
 * Graph node whose only bool output is true when a left int is strictly greater than a right int.
 * The inputs live in slots 0 and 1 of AllWiredInputs and are read through casting properties. Both
 * must be wired before any value is requested. Typed reads go through EvaluatorHelper with this
 * node.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Int_GreaterThan : IExecGraphNode
    {
        [ProtoMember(1)]
        public uint NodeId { get; set; }
        /// <summary>
        /// Not marked with ProtoMember, unlike NodeId. It begins as two null slots.
        /// </summary>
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

        public IExecGraphNodeInput<int> Left { get { return (IExecGraphNodeInput<int>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<int> Right { get { return (IExecGraphNodeInput<int>)AllWiredInputs[1]; } }

        public Eval_Comparison_Int_GreaterThan()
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
        public Eval_Comparison_Int_GreaterThan(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// Reads both inputs for any index. 5 and 5 give false, and int.MinValue against 0 gives
        /// false with no overflow.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            int valLeft = Left.GetValue(context);
            int valRight = Right.GetValue(context);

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
