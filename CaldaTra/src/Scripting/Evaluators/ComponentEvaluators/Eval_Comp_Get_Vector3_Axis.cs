/*
 * Extracts one float component from a vector produced by a child evaluator. The vector evaluator
 * is the only child, as indexer slot 0 and as the single serialized atom. The axis to read is a
 * plain property set through the constructor, not a child evaluator, so neither the indexer nor
 * the atom methods touch it.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	[ProtoContract]
	public class Eval_Comp_Get_Vector3_Axis : IEvaluator<float>, ISerializableAtom
	{
        public Type META_OutputType => typeof(float);

        public Type[] META_InputTypes => new Type[] { typeof(Vector3) };


        public IEvaluator this[int index]
        {
            get
            {
                if (index == 0) return Vector;

                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                if (index == 0)
                {
                    Vector = (IEvaluator<Vector3>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        public IEvaluator<Vector3> Vector { get; set; }

        /// <summary>
        /// Selects which component Evaluate returns; a newly made instance keeps the enum's default
        /// value until this is set.
        /// </summary>
        public Vector3Axis AxisToReturn { get; set; }

        public Eval_Comp_Get_Vector3_Axis()
        {
        }

        public Eval_Comp_Get_Vector3_Axis(IEvaluator<Vector3> vector, Vector3Axis vector3Axis)
        {
            Vector = vector;
            AxisToReturn = vector3Axis;
        }

        public float Evaluate(RootScriptingContext context)
		{
			// The vector is evaluated even when the axis falls through to the default case.
			Vector3 vector = Vector.Evaluate(context);

			switch (AxisToReturn)
			{
				case Vector3Axis.X:
				{
					return vector.X;
				}
				case Vector3Axis.Y:
				{
					return vector.Y;
				}
				case Vector3Axis.Z:
				{
					return vector.Z;
				}
				// Any value other than X, Y or Z, such as an integer cast to the enum, returns 0
				// instead of throwing.
				default:
				{
					return 0;
				}
			}
		}

        public IEvaluator<float> MakeInstanceOf()
        {
            return new Eval_Comp_Get_Vector3_Axis();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;

            Vector = (IEvaluator<Vector3>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Vector);
        }
    }
}
