/*
 * Defines a two-input node that evaluates a Left and a Right int and returns one of five integer
 * results chosen by output index: 0 adds, 1 subtracts, 2 multiplies, 3 divides and 4 takes the
 * remainder. The index constants follow the order of the output metadata. Both inputs are wired
 * through SetInput and read afresh on each evaluation. The result is returned boxed as an int, and
 * unlike the floating-point variants, the divide and remainder outputs can throw.
 */
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{

    [ProtoBuf.ProtoContract]
    public class Eval_Op_Arith_Int : IExecGraphNode
    {

        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// Two null entries reserve slots 0 and 1 for Left and Right. The accessors index them
        /// directly.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; } = new List<IExecGraphNodeInput>() { null!,null! };
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
        {
            new MetaExecGraphNodeInput("Left", typeof(int), 0),
            new MetaExecGraphNodeInput("Right", typeof(int), 1),
        };
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
        {
            new MetaExecGraphNodeOutput("Add", typeof(int), 0),
            new MetaExecGraphNodeOutput("Subtract", typeof(int), 1),
            new MetaExecGraphNodeOutput("Multiply", typeof(int), 2),
            new MetaExecGraphNodeOutput("Divide", typeof(int), 3),
            new MetaExecGraphNodeOutput("Mod", typeof(int), 4),
        };

        /// <summary>
        /// Keep these equal to the positions of the matching entries in META_OUTPUTS_STATIC.
        /// </summary>
        public const int Add = 0;
        public const int Subtract = 1;
        public const int Multiply = 2;
        public const int Divide = 3;
        public const int Mod = 4;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        public IExecGraphNodeInput<int> Left => (IExecGraphNodeInput<int>)AllWiredInputs[0];
        public IExecGraphNodeInput<int> Right => (IExecGraphNodeInput<int>)AllWiredInputs[1];

        public Eval_Op_Arith_Int()
        {
        }

        public Eval_Op_Arith_Int(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
        {
            SetInput(leftNode, leftIndex, 0); // set Left input as data from the node output
            SetInput(rightNode, rightIndex, 1); // set Right input as data from the node output
        }
        public object? GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // Both inputs are evaluated before the index is examined.
            var left = Left.GetValue(context);
            var right = Right.GetValue(context);

            switch (index)
            {
                case Add:
                // In an unchecked context, overflow wraps, so int.MaxValue + 1 becomes
                // int.MinValue. Checked arithmetic throws OverflowException instead.
                return left + right;
                case Subtract:
                return left - right;
                case Multiply:
                return left * right;
                case Divide:
                // Truncates toward zero, so 7 / 2 is 3 and -7 / 2 is -3. A zero divisor throws
                // DivideByZeroException.
                return left / right;
                case Mod:
                // Takes the sign of left: -7 % 2 is -1 and 7 % -2 is 1. A zero divisor throws
                // DivideByZeroException.
                return left % right;
                default:
                // Any index above 4 returns null.
                return null;
            }
        }
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);
        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
