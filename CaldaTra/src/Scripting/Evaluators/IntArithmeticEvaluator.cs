/*
 * Performs integer arithmetic on two int child evaluators, with the operator supplied by a third
 * child each time the expression runs. The slots are Left 0, Operation 1 and Right 2, matching
 * META_InputTypes and the atom order in RetrieveSerializableAtoms and ReconstructFromAtoms.
 * META_EvaluatorInfo registers a blank instance of this class as the prototype for int-returning
 * evaluators.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;
using ProtoBuf.Meta;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Scripting.Evaluators
{
    [ProtoContract(SkipConstructor = true)]
    public class IntArithmeticEvaluator : IEvaluator<int>, ISerializableAtom
    {
        public IEvaluator<int> Left { get; set; }
        public IEvaluator<ArithmeticOperation> Operation { get; set; }
        public IEvaluator<int> Right { get; set; }

        public Type META_OutputType => typeof(int);

        public Type[] META_InputTypes => new Type[] { typeof(int), typeof(ArithmeticOperation), typeof(int) };

        public IEvaluator this[int index]
        {
            get
            {
                switch(index)
                {
                    case 0:
                        return Left;
                    case 1:
                        return Operation;
                    case 2:
                        return Right;
                    default:
                        throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            set
            {
                switch(index)
                {
                    case 0:
                        Left = (IEvaluator<int>)value;
                        break;
                    case 1:
                        Operation = (IEvaluator<ArithmeticOperation>)value;
                        break;
                    case 2:
                        Right = (IEvaluator<int>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }

        public IntArithmeticEvaluator()
        {
        }
        public IntArithmeticEvaluator(IEvaluator<int> left, IEvaluator<ArithmeticOperation> operation, IEvaluator<int> right)
        {
            Left = left;
            Operation = operation;
            Right = right;
        }

        /// <summary>
        /// Both operands and the operator are evaluated before dispatch. An operator outside the
        /// five handled values throws NotImplementedException.
        /// </summary>
        public int Evaluate(RootScriptingContext context)
        {
            int l = Left.Evaluate(context);
            int r = Right.Evaluate(context);
            ArithmeticOperation operation = Operation.Evaluate(context);

            switch(operation)
            {
                case ArithmeticOperation.Add:
                    // In C#'s default unchecked context, Add, Subtract and Multiply wrap on
                    // overflow: int.MaxValue + 1 gives int.MinValue.
                    return l + r;
                case ArithmeticOperation.Subtract:
                    return l - r;
                case ArithmeticOperation.Multiply:
                    return l * r;
                case ArithmeticOperation.Divide:
                    // Division truncates toward zero: -7 / 2 is -3. A zero Right throws
                    // DivideByZeroException, and int.MinValue / -1 throws OverflowException.
                    return l / r;
                case ArithmeticOperation.Mod:
                    // The result takes the sign of Left: -7 % 2 is -1 and 7 % -2 is 1. A zero
                    // Right throws DivideByZeroException.
                    return l % r;
                default:
                    throw new NotImplementedException($"No handling for operator {operation}");
            }
        }

        public IEvaluator<int> MakeInstanceOf()
        {
            // The blank instance has null children, so calling Evaluate on it throws
            // NullReferenceException until all three slots are set.
            return new IntArithmeticEvaluator();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Left);
            traceResult.Add(Operation);
            traceResult.Add(Right);
        }
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Three atoms are read back in the order they were written.
            totalChildren = 3;

            object[] values = thisNode.ValuesAtOffsets(3);
            this.Left = (IEvaluator<int>)values[0];
            this.Operation = (IEvaluator<ArithmeticOperation>)values[1];
            this.Right = (IEvaluator<int>)values[2];
        }
    }
}
