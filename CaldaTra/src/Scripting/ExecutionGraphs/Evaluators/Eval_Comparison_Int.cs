/*
 * Graph node that compares two int inputs and offers five bool outputs, one per relation, picked
 * by output index. The public constants name those indices and also tag the output metadata, so
 * the index a caller passes, its metadata entry and the branch taken line up. Inputs sit in wiring
 * slots 0 and 1 and must both be wired before evaluation. Typed reads are routed through
 * EvaluatorHelper with this node.
 */
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Comparison_Int : IExecGraphNode
    {
        /// <summary>
        /// Output indices 0 to 4. Changing one shifts both the metadata entry and the branch it
        /// selects in GetOutputValueBase.
        /// </summary>
        public const int Equal = 0;
        public const int GreaterThan = 1;
        public const int GreaterThanEquals = 2;
        public const int LessThan = 3;
        public const int LessThanEquals = 4;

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
           new("Equals", typeof(bool), Equal),
           new("GreaterThan", typeof(bool), GreaterThan),
           new("GreatherThanEquals", typeof(bool), GreaterThanEquals),
           new("LessThan", typeof(bool), LessThan),
           new("LessThanEquals", typeof(bool), LessThanEquals)
        ];

        /// <summary>
        /// Throws InvalidCastException if slot 0 holds an input that is not typed int.
        /// </summary>
        public IExecGraphNodeInput<int> Left { get { return (IExecGraphNodeInput<int>)AllWiredInputs[0]; } }
        public IExecGraphNodeInput<int> Right { get { return (IExecGraphNodeInput<int>)AllWiredInputs[1]; } }

        public Eval_Comparison_Int()
        {
            AllWiredInputs =
            [
                null,
                null
            ];
        }
        public Eval_Comparison_Int(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0);
            SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// Both inputs are read before the index is checked, so even an unknown index needs both
        /// wired. With Left 3 and Right 5, index 3 (LessThan) gives true and index 1 (GreaterThan)
        /// gives false.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            int ValLeft = Left.GetValue(context);
            int ValRight = Right.GetValue(context);

            if (index == Equal)
            {
                return ValLeft == ValRight;
            }
            else if (index == GreaterThan)
            {
                return ValLeft > ValRight;
            }
            else if (index == GreaterThanEquals)
            {
                return ValLeft >= ValRight;
            }
            else if (index == LessThan)
            {
                return ValLeft < ValRight;
            }
            else if (index == LessThanEquals)
            {
                return ValLeft <= ValRight;
            }

            // Any index above 4 matches no branch and yields null rather than a bool.
            return null;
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
