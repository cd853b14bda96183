/*
 * Reports whether the collection from its single child evaluator holds at least one element. The
 * child lives in Collection, is reached as indexer slot 0, and is carried through serialization as
 * the only atom after this node. RetrieveSerializableAtoms writes it and ReconstructFromAtoms
 * reads it back.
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
	public class Eval_Collection_NotEmpty<T> : IEvaluator<bool>, ISerializableAtom
	{
        public Type META_OutputType => typeof(bool);

        public Type[] META_InputTypes => new Type[] { typeof(IEvaluator<ICollection<T>>) };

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

        public Eval_Collection_NotEmpty()
        {
        }

        public Eval_Collection_NotEmpty(IEvaluator<ICollection<T>> collection)
        {
            Collection = collection;
        }

        public bool Evaluate(RootScriptingContext context)
		{
			ICollection<T> collection = Collection.Evaluate(context);

			// As with IsEmpty and Contains, a null collection is checked before it is
			// dereferenced.
			if(collection != null && collection.Count > 0)
				return true;

			// Both a null collection and an empty one reach this return, so an empty list and a
			// null give the same false.
			return false;
		}

        /// <summary>
        /// Yields an instance with no child, which needs Collection set before it can be evaluated.
        /// </summary>
        public IEvaluator<bool> MakeInstanceOf()
        {
            return new Eval_Collection_NotEmpty<T>();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // totalChildren = 1 tells the caller that exactly one following atom, the one at
            // offset +1, belongs to this node.
            totalChildren = 1;
           
            Collection = (IEvaluator<ICollection<T>>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Collection);
        }
    }
}
