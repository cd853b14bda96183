/*
 * Compares two float-valued child evaluators using an operator that is also an evaluator, and
 * yields a bool for script conditions. The three children keep one order everywhere: Left,
 * Operation, Right. The indexer, META_InputTypes, the atom writer and ReconstructFromAtoms all
 * rely on that order, so changing it in one place means changing it in all. Evaluate reads all
 * three children on every call and then switches on the operator. Protobuf-net skips the
 * constructor, and the children are restored from atoms rather than from protobuf members.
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
    public class NumericComparisonEvaluator : IEvaluator<bool>, ISerializableAtom
    {
        public IEvaluator<float> Left { get; set; }
        public IEvaluator<NumericComparisonOperation> Operation { get; set; }
        public IEvaluator<float> Right { get; set; }

        public Type META_OutputType => typeof(bool);

        public Type[] META_InputTypes => new Type[] { typeof(float), typeof(NumericComparisonOperation), typeof(float) };

        /// <summary>
        /// Setting a slot with an evaluator of the wrong type throws InvalidCastException from the
        /// cast, and the slot keeps its old child.
        /// </summary>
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
                        Left = (IEvaluator<float>)value;
                        break;
                    case 1:
                        Operation = (IEvaluator<NumericComparisonOperation>)value;
                        break;
                    case 2:
                        Right = (IEvaluator<float>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }

        /// <summary>
        /// Leaves all three children null, so they must be filled through the indexer or
        /// ReconstructFromAtoms before Evaluate is called, or Evaluate throws
        /// NullReferenceException.
        /// </summary>
        public NumericComparisonEvaluator()
        {

        }

        public NumericComparisonEvaluator(IEvaluator<float> left, IEvaluator<NumericComparisonOperation> operation, IEvaluator<float> right)
        {
            Left = left;
            Operation = operation;
            Right = right;
        }
        /// <summary>
        /// This defaults the operation to Equals, which is exact float equality.
        /// </summary>
        public NumericComparisonEvaluator(IEvaluator<float> left, IEvaluator<float> right)
            :this(left, new ConstantEvaluator<NumericComparisonOperation>(NumericComparisonOperation.Equals), right)
        {
        }

        public bool Evaluate(RootScriptingContext context)
        {
            // Children are evaluated in the order Left, Right, Operation, so any side effects in
            // the child trees run in that order.
            float l = Left.Evaluate(context);
            float r = Right.Evaluate(context);
            NumericComparisonOperation operation = Operation.Evaluate(context);

            switch(operation)
            {
                case NumericComparisonOperation.Equals:
                    // Exact float comparison. 0.1f + 0.2f may not equal 0.3f, and NaN never equals
                    // anything, including itself.
                    return l == r;
                case NumericComparisonOperation.GreaterThan:
                    // Every ordered comparison returns false when either side is NaN.
                    return l > r;
                // With l = 2 and r = 2, GreaterThanEquals and LessThanEquals return true, while
                // GreaterThan and LessThan return false.
                case NumericComparisonOperation.GreaterThanEquals:
                    return l >= r;
                case NumericComparisonOperation.LessThan:
                    return l < r;
                case NumericComparisonOperation.LessThanEquals:
                    return l <= r;
                default:
                    // An operator value outside the five named cases, such as an unnamed enum
                    // value cast in, throws here instead of returning false.
                    throw new NotImplementedException($"No handling for operator {operation}");
            }
        }

        public IEvaluator<bool> MakeInstanceOf()
        {
            // The new node has no children and shares none with this one.
            return new NumericComparisonEvaluator();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The order is Left, Operation, Right, matching the indexer slots and the offsets read
            // back.
            traceResult.Add(Left);
            traceResult.Add(Operation);
            traceResult.Add(Right);
        }
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Fixed at 3 because the write side always adds exactly three atoms, including null
            // children.
            totalChildren = 3;

            object[] values = thisNode.ValuesAtOffsets(3);
            this.Left = (IEvaluator<float>)values[0];
            this.Operation = (IEvaluator<NumericComparisonOperation>)values[1];
            this.Right = (IEvaluator<float>)values[2];
        }
    }
}
