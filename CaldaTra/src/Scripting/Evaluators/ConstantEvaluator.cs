using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// Evaluator that stores a constant value.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class ConstantEvaluator<T> : IEvaluator<T>, ISerializableAtom
    {
        /// <summary>
        /// The constant to evaluate.
        /// </summary>
        public T Constant { get; set; }

        /// <summary>
        /// META.  Return typeof(T).
        /// </summary>
        public Type META_OutputType => typeof(T);
        /// <summary>
        /// META.  Return an empty array.
        /// </summary>
        public Type[] META_InputTypes => new Type[0];

        /// <summary>
        /// Thrown exception since a constant has no input.
        /// </summary>
        public IEvaluator this[int index]
        {
            // A constant has no child inputs, so every index throws. Callers should use
            // META_InputTypes, which is empty here, to decide whether to walk the children.
            get
            {
                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ConstantEvaluator()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="constant">value to use.</param>
        public ConstantEvaluator(T constant)
        {
            Constant = constant;
        }

        /// <summary>
        /// Return constant.
        /// </summary>
        /// <param name="context">context to use.</param>
        public T Evaluate(RootScriptingContext context)
        {
            // The same stored value is returned every time. For reference types, every caller
            // shares that one instance.
            return Constant;
        }

        /// <summary>
        /// Create a new instance of our Type of Evaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator<T> MakeInstanceOf()
        {
            // The new instance holds default(T), not this node's Constant.
            return new ConstantEvaluator<T>();
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="traceResult"></param>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The raw value is written as an atom, not a child evaluator. This makes a constant a
            // leaf in the serialized tree.
            traceResult.Add(Constant);
        }

        /// <summary>
        /// Deserialization
        /// </summary>
        /// <param name="thisNode"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalChildren"></param>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;

            object[] values = thisNode.ValuesAtOffsets(1);
            // The cast throws if the stored atom is not of type T. For a value-type T, a null atom
            // also throws.
            this.Constant = (T)values[0];
        }
    }
}
