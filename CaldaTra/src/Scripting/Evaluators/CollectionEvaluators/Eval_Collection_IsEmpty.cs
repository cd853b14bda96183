/*
 * Tests whether the collection from its single child evaluator has no elements, giving a boolean
 * script node. The child is held in Collection and exposed as indexer slot 0. It is the one atom
 * after this node, written by RetrieveSerializableAtoms and read by ReconstructFromAtoms.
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
	public class Eval_Collection_IsEmpty<T> : IEvaluator<bool>, ISerializableAtom
	{
        public Type META_OutputType => typeof(bool);

        public Type[] META_InputTypes => new Type[] { typeof(ICollection<T>) };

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
                    Collection = (IEvaluator<ICollection<T>>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        public IEvaluator<ICollection<T>> Collection { get; set; }

        public Eval_Collection_IsEmpty()
        {
        }

        public Eval_Collection_IsEmpty(IEvaluator<ICollection<T>> collection)
        {
            Collection = collection;
        }

        public bool Evaluate(RootScriptingContext context)
		{
			ICollection<T> collection = Collection.Evaluate(context);

			// A null collection counts as not empty here, and Eval_Collection_NotEmpty also
			// returns false for null, so null passes neither test.
			if(collection == null)
				return false;

			return collection.Count == 0;
		}

        /// <summary>
        /// The new instance has no child, so Collection must be set through the indexer or
        /// ReconstructFromAtoms before Evaluate is called.
        /// </summary>
        public IEvaluator<bool> MakeInstanceOf()
        {
            return new Eval_Collection_IsEmpty<T>();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Exactly one child atom follows this node, and it is read at offset +1.
            totalChildren = 1;
           
            Collection = (IEvaluator<ICollection<T>>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Collection);
        }
    }
}
