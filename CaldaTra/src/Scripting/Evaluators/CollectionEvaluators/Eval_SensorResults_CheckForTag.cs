/*
 * Checks a set of sensor results for any detected entity that carries the given tags, returning a
 * boolean. Collection supplies the results and TagToCheck supplies the tags, as indexer slots 0
 * and 1. The serialization pair writes and reads them in that same order. Each result's
 * EntityFound is tested with HasAllTags against one tag value, which is evaluated once per call.
 */
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Entities;

namespace CaldaTra.Scripting.Evaluators.CollectionEvaluators
{
	[ProtoContract]
	public class Eval_SensorResults_CheckForTag : IEvaluator<bool>, ISerializableAtom
	{
        public Type META_OutputType => typeof(bool);

        public Type[] META_InputTypes => new Type[] { typeof(IEvaluator<ICollection<SensorResult>>), typeof(IEvaluator<EntityTags>) };

        public IEvaluator this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Collection;
                    case 1:
                        return TagToCheck;
                    default:
                        throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        // A value of the wrong evaluator type throws InvalidCastException from
                        // this cast.
                        Collection = (IEvaluator<ICollection<SensorResult>>)value;
                        break;
                    case 1:
                        TagToCheck = (IEvaluator<EntityTags>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }
        public IEvaluator<ICollection<SensorResult>> Collection { get; set; }

        public IEvaluator<EntityTags> TagToCheck { get; set; }

        public Eval_SensorResults_CheckForTag()
        {
        }

        public Eval_SensorResults_CheckForTag(IEvaluator<ICollection<SensorResult>> collection, IEvaluator<EntityTags> tagToCheck)
        {
            Collection = collection;
            TagToCheck = tagToCheck;
        }

        public bool Evaluate(RootScriptingContext context)
		{
			ICollection<SensorResult> sensorResults = Collection.Evaluate(context);
			// The tags are evaluated before the null check, so TagToCheck runs on every call even
			// when there are no results to test.
			EntityTags tags = TagToCheck.Evaluate(context);

			// Stops at the first match; an empty or null collection returns false.
			if(sensorResults == null)
				return false;

			foreach(SensorResult sensorResult in sensorResults)
			{
				// Every result is compared against the same tag value, and only its EntityFound is
				// inspected, not its other fields.
				if(sensorResult.EntityFound.HasAllTags(tags))
					return true;
			}

			return false;
		}

        public IEvaluator<bool> MakeInstanceOf()
        {
            return new Eval_SensorResults_CheckForTag();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 2;

            // values[0] must be the collection atom and values[1] the tag atom, matching the order
            // in which RetrieveSerializableAtoms adds them.
            object[] values = thisNode.ValuesAtOffsets(2);
            Collection = (IEvaluator<ICollection<SensorResult>>)values[0];
            TagToCheck = (IEvaluator<EntityTags>)values[1];
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Collection);
            traceResult.Add(TagToCheck);
        }
    }
}
