/*
 * Picks the sensor result with the smallest Distance from the collection produced by its single
 * child evaluator. That child is indexer slot 0 and the one serialized atom after this node.
 * Evaluate scans the results once, keeping the best so far. When nothing qualifies it returns a
 * freshly constructed SensorResult rather than null.
 */
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities.Sensors;

namespace CaldaTra.Scripting.Evaluators.CollectionEvaluators
{
	[ProtoContract]
	public class Eval_SensorResults_Closest : IEvaluator<SensorResult>, ISerializableAtom
	{
        public Type META_OutputType => typeof(SensorResult);

        public Type[] META_InputTypes => new Type[] { typeof(ICollection<SensorResult>) };

        public IEvaluator this[int index]
        {
            get
            {
                if (index == 0) return Collection;

                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                if (index == 0)
                {
                    Collection = (IEvaluator<ICollection<SensorResult>>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }
        public IEvaluator<ICollection<SensorResult>> Collection { get; set; }

        public Eval_SensorResults_Closest()
        {
        }

        public Eval_SensorResults_Closest(IEvaluator<ICollection<SensorResult>> collection)
        {
            Collection = collection;
        }

        public SensorResult Evaluate(RootScriptingContext context)
		{
			ICollection<SensorResult> sensorResults = Collection.Evaluate(context);

			if(sensorResults == null || sensorResults.Count == 0)
				return new SensorResult();

			// Starting at float.MaxValue lets any smaller finite distance win the first
			// comparison. A result whose Distance is float.MaxValue or NaN never passes the strict
			// less-than, so if every result is like that, the default result below is returned.
			float closestDistance = float.MaxValue;
			SensorResult closestResult = new SensorResult();

			foreach(SensorResult sensorResult in sensorResults)
			{
				// Strict less-than keeps the earliest of equal distances: for distances 5, 2, 2
				// the second result is returned, not the third.
				if(sensorResult.Distance < closestDistance)
				{
					closestResult = sensorResult;
					closestDistance = sensorResult.Distance;
				}
			}

			return closestResult;
		}

        public IEvaluator<SensorResult> MakeInstanceOf()
        {
            return new Eval_SensorResults_Closest();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;
           
            Collection = (IEvaluator<ICollection<SensorResult>>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Collection);
        }
    }
}
