/*
 * Returns one component of a Vector3 as a float. One child evaluator supplies the vector and
 * another picks X, Y or Z. Both are evaluated on every call, so the chosen axis can change between
 * evaluations. The vector is slot 0 and the axis is slot 1 in the indexer, META_InputTypes and
 * both serialization methods, and these must stay in step for saved trees to load correctly.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ProtoBuf.Meta;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// Evaluator that gets a single axis (X, Y, or Z) from a Vector3
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class Vector3AxisEvaluator : IEvaluator<float>, ISerializableAtom
    {
        public IEvaluator<Vector3> Vector { get; set; }
        public IEvaluator<Vector3Axis> AxisToReturn { get; set; }

        /// <summary>
        /// META.  Return typeof(float).
        /// </summary>
        public Type META_OutputType => typeof(float);

        /// <summary>
        /// META.  Return 
        /// { typeof(Vector3),
        ///   typeof(Vector3Axis)
        /// }
        /// </summary>
        public Type[] META_InputTypes => new Type[] { typeof(Vector3), typeof(Vector3Axis) };


        /// <summary>
        /// Indexer get/set
        /// </summary>
        public IEvaluator this[int index]
        {
            // Indices other than 0 and 1 throw NotSupportedException, for both reading and
            // writing.
            get
            {
                if (index == 0)
                {
                    return Vector;
                }
                else if (index == 1)
                {
                    return AxisToReturn;
                }

                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                // Each slot setter casts the value, so an evaluator with the wrong output type
                // throws InvalidCastException at assignment.
                if (index == 0)
                {
                    Vector = (IEvaluator<Vector3>)value;
                    return;
                }
                else if (index == 1)
                {
                    AxisToReturn = (IEvaluator<Vector3Axis>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        public Vector3AxisEvaluator()
        {
        }

        public Vector3AxisEvaluator(IEvaluator<Vector3> vector, IEvaluator<Vector3Axis> axis)
        {
            Vector = vector;
            AxisToReturn = axis;
        }

        /// <summary>
        /// The axis is evaluated before the vector. A null child throws NullReferenceException.
        /// </summary>
        public float Evaluate(RootScriptingContext context)
        {
            Vector3Axis axisValue = AxisToReturn.Evaluate(context);
            Vector3 vectorVal = Vector.Evaluate(context);
            // Example: the vector (1, 2, 3) with axis Y returns 2. Any axis value other than X, Y
            // or Z throws NotImplementedException.
            switch (axisValue)
            {
                case Vector3Axis.X:
                    return vectorVal.X;
                case Vector3Axis.Y:
                    return vectorVal.Y;
                case Vector3Axis.Z:
                    return vectorVal.Z;
                default:
                    throw new NotImplementedException($"No handling for operator {axisValue}");
            }
        }

        /// <summary>
        /// Create a new instance of our Type of Evaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator<float> MakeInstanceOf()
        {
            // Returns an evaluator with both children null, to be filled through the indexer.
            return new Vector3AxisEvaluator();
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="traceResult"></param>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // Writes the vector first, then the axis, matching the reads in ReconstructFromAtoms.
            traceResult.Add(Vector);
            traceResult.Add(AxisToReturn);
        }

        /// <summary>
        /// Deserialization
        /// </summary>
        /// <param name="thisNode"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalChildren"></param>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Two atoms, the same count that RetrieveSerializableAtoms writes.
            totalChildren = 2;

            object[] values = thisNode.ValuesAtOffsets(2);
            this.Vector = (IEvaluator<Vector3>)values[0];
            this.AxisToReturn = (IEvaluator<Vector3Axis>)values[1];
        }
    }
}
