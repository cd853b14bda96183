/*
 * Combines two Vector3 values, each from a child evaluator, into a float, using an operation that
 * is also read from a child evaluator at evaluation time. The slots are Left 0, Operation 1 and
 * Right 2. The indexer, META_InputTypes and both serialization methods rely on that order, so
 * changing one of them without the others misaligns restored trees. Distance is the only handled
 * operation, and any other value throws NotImplementedException.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Serialization;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// Evaluator that performs an operation on a Vector3
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class Eval_Op_Vector3_Float : IEvaluator<float>, ISerializableAtom
    {
        /// <summary>
        /// Start point for Distance. Swapping Left and Right does not change the distance result.
        /// </summary>
        public IEvaluator<Vector3> Left { get; set; }
        public IEvaluator<Vector3Operations> Operation { get; set; }
        public IEvaluator<Vector3> Right { get; set; }

        public Type META_OutputType => typeof(float);

        public Type[] META_InputTypes => new Type[] { typeof(Vector3), typeof(Vector3Operations), typeof(Vector3) };

        /// <summary>
        /// Setting a slot casts the value, so an evaluator with the wrong output type throws
        /// InvalidCastException here rather than during evaluation.
        /// </summary>
        public IEvaluator this[int index]
        {
            get
            {
                switch (index)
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
                switch (index)
                {
                    case 0:
                        Left = (IEvaluator<Vector3>)value;
                        break;
                    case 1:
                        Operation = (IEvaluator<Vector3Operations>)value;
                        break;
                    case 2:
                        Right = (IEvaluator<Vector3>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }

            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Eval_Op_Vector3_Float()
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="left"></param>
        /// <param name="op"></param>
        /// <param name="right"></param>
        public Eval_Op_Vector3_Float(IEvaluator<Vector3> left, IEvaluator<Vector3Operations> op, IEvaluator<Vector3> right)
        {
            Left = left;
            Operation = op;
            Right = right;
        }

        /// <summary>
        /// Left, Right and Operation are all evaluated, in that order, before the operation is
        /// checked, so the children's side effects happen even when the operation is unsupported.
        /// </summary>
        public float Evaluate(RootScriptingContext context)
        {
            Vector3 leftVal = Left.Evaluate(context);
            Vector3 rightVal = Right.Evaluate(context);
            Vector3Operations op = Operation.Evaluate(context);

            switch (op)
            {
                case Vector3Operations.Distance:
                    // Length of the difference vector. Example: left (1,2,2) and right (4,6,2)
                    // give the difference (3,4,0) and the result 5. The result is never negative.
                    return (float)Math.Abs((rightVal - leftVal).Length());
                default:
                    throw new NotImplementedException($"No handling for operator {op}");
            }
        }

        /// <summary>
        /// Create a new instance of our Type of Evaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator<float> MakeInstanceOf()
        {
            // The new evaluator has null children, so it must be filled through the indexer before
            // Evaluate is called.
            return new Eval_Op_Vector3_Float();
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="traceResult"></param>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Left);
            traceResult.Add(Operation);
            traceResult.Add(Right);
        }

        /// <summary>
        /// Deserialization
        /// </summary>
        /// <param name="thisNode"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalChildren"></param>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Must stay at three, matching the atoms written in the same Left, Operation, Right
            // order.
            totalChildren = 3;

            object[] values = thisNode.ValuesAtOffsets(3);
            this.Left = (IEvaluator<Vector3>)values[0];
            this.Operation = (IEvaluator<Vector3Operations>)values[1];
            this.Right = (IEvaluator<Vector3>)values[2];
        }
    }
}
