/*
 * Defines a two-input node that evaluates a Left and a Right double and returns one of five
 * results chosen by the output index: 0 adds, 1 subtracts, 2 multiplies, 3 divides and 4 takes the
 * remainder. The index constants follow the order of the output metadata, so reordering one
 * without the other changes which operation a downstream wire receives. Inputs are wired through
 * SetInput, and typed reads go through EvaluatorHelper with this node. Each evaluation pulls both
 * inputs anew.
 */
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{

    [ProtoBuf.ProtoContract]
    public class Eval_Op_Arith_Double : IExecGraphNode
    {

        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// Two null placeholders so that slots 0 and 1 exist for Left and Right before wiring. The
        /// accessors index them directly.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; } = new List<IExecGraphNodeInput>() { null!,null! };
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
        {
            new MetaExecGraphNodeInput("Left", typeof(double), 0),
            new MetaExecGraphNodeInput("Right", typeof(double), 1),
        };
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
        {
            new MetaExecGraphNodeOutput("Add", typeof(double), 0),
            new MetaExecGraphNodeOutput("Subtract", typeof(double), 1),
            new MetaExecGraphNodeOutput("Multiply", typeof(double), 2),
            new MetaExecGraphNodeOutput("Divide", typeof(double), 3),
            new MetaExecGraphNodeOutput("Mod", typeof(double), 4),
        };

        /// <summary>
        /// These values must stay equal to the positions of the matching entries in
        /// META_OUTPUTS_STATIC.
        /// </summary>
        public const int Add = 0;
        public const int Subtract = 1;
        public const int Multiply = 2;
        public const int Divide = 3;
        public const int Mod = 4;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Both accessors return null while their slot is unwired, and GetValue on that null
        /// throws.
        /// </summary>
        public IExecGraphNodeInput<double> Left => (IExecGraphNodeInput<double>)AllWiredInputs[0];
        public IExecGraphNodeInput<double> Right => (IExecGraphNodeInput<double>)AllWiredInputs[1];

        public Eval_Op_Arith_Double()
        {
        }

        public Eval_Op_Arith_Double(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0); // set Left input as data from the node output
            SetInput(rightNode, rightIndex, 1); // set Right input as data from the node output
        }
        public object? GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // Both inputs are evaluated before the switch, even when the index turns out to be
            // unknown.
            var left = Left.GetValue(context);
            var right = Right.GetValue(context);

            switch (index)
            {
                case Add:
                return left + right;
                case Subtract:
                return left - right;
                case Multiply:
                return left * right;
                case Divide:
                // Follows IEEE rules with no exception: 1.0 / 0.0 is positive infinity and 0.0 /
                // 0.0 is NaN.
                return left / right;
                case Mod:
                // The remainder keeps the sign of left: 7.5 % 2.0 is 1.5, -7.5 % 2.0 is -1.5, and
                // any x % 0.0 is NaN.
                return left % right;
                default:
                // Indexes 5 and above return null.
                return null;
            }
        }
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);
        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
