/*
 * Applies a one-input float operation to a value produced by a child evaluator, with the operation
 * chosen at evaluation time by another child evaluator. The operation sits in slot 0 and the input
 * in slot 1. The indexer, META_InputTypes, RetrieveSerializableAtoms and ReconstructFromAtoms all
 * use that same order, so a new slot has to be added to each of them together. Only Abs is
 * handled, and any other operation throws.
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
    /// <summary>
    /// SkipConstructor makes protobuf-net create instances without running any constructor.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class Eval_Op_Float_Single : IEvaluator<float>, ISerializableAtom
    {
        public IEvaluator<float> Input { get; set; }
        public IEvaluator<CompositeComplexEvaluators.FloatOperationsSingle> Operation { get; set; }

        public Type META_OutputType => typeof(float);
        public Type[] META_InputTypes => new Type[] { typeof(CompositeComplexEvaluators.FloatOperationsSingle), typeof(float) };

        public IEvaluator this[int index]
        {
            get
            {
                switch(index)
                {
                    case 0:
                        return Operation;
                    case 1:
                        return Input;
                    default:
                        throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            set
            {
                switch(index)
                {
                    case 0:
                        Operation = (IEvaluator<CompositeComplexEvaluators.FloatOperationsSingle>)value;
                        break;
                    case 1:
                        Input = (IEvaluator<float>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }

        public Eval_Op_Float_Single()
        {
        }
        public Eval_Op_Float_Single(IEvaluator<CompositeComplexEvaluators.FloatOperationsSingle> op, IEvaluator<float> input)
        {
            Operation = op;
            Input = input;
        }

        /// <summary>
        /// Both children are evaluated before the switch, so Input runs even when the operation
        /// turns out to be unsupported. A null child throws NullReferenceException.
        /// </summary>
        public float Evaluate(RootScriptingContext context)
        {
            CompositeComplexEvaluators.FloatOperationsSingle op = Operation.Evaluate(context);
            float inputVal = Input.Evaluate(context);

            switch(op)
            {
                // Example: an input of -3.5 returns 3.5, and NaN stays NaN.
                case CompositeComplexEvaluators.FloatOperationsSingle.Abs:
                    return (float)Math.Abs(inputVal);
                default:
                    throw new NotImplementedException($"No handling for operator {op}");
            }
        }

        /// <summary>
        /// Returns a blank evaluator whose children stay null until they are set through the
        /// indexer or ReconstructFromAtoms.
        /// </summary>
        public IEvaluator<float> MakeInstanceOf()
        {
            return new Eval_Op_Float_Single();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Operation);
            traceResult.Add(Input);
        }
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Two atoms are consumed, matching the two written by RetrieveSerializableAtoms in the
            // same Operation, Input order.
            totalChildren = 2;

            object[] values = thisNode.ValuesAtOffsets(2);
            this.Operation = (IEvaluator<CompositeComplexEvaluators.FloatOperationsSingle>)values[0];
            this.Input = (IEvaluator<float>)values[1];
        }
    }
}
