/*
 * Decides whether the collection from one child evaluator contains the value from a second child
 * evaluator, and returns the answer as a boolean script node. The children sit in indexer slots 0
 * and 1, in the order META_InputTypes lists them. RetrieveSerializableAtoms writes them in that
 * same order, and ReconstructFromAtoms reads them back from the atoms that follow this node.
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
	public class Eval_Collection_Contains<T> : IEvaluator<bool>, ISerializableAtom
	{
        public Type META_OutputType => typeof(bool);

        public Type[] META_InputTypes => new Type[] { typeof(ICollection<T>), typeof(T) };

        public IEvaluator this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Collection;
                    case 1:
                        return DoesContain;
                    default:
                        throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        // A child of the wrong evaluator type fails this cast with
                        // InvalidCastException and is not stored.
                        Collection = (IEvaluator<ICollection<T>>)value;
                        break;
                    case 1:
                        DoesContain = (IEvaluator<T>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }
        public IEvaluator<ICollection<T>> Collection { get; set; }

        public IEvaluator<T> DoesContain { get; set; }

        public Eval_Collection_Contains()
        {
        }

        public Eval_Collection_Contains(IEvaluator<ICollection<T>> collection, IEvaluator<T> doesContain)
        {
            Collection = collection;
            DoesContain = doesContain;
        }

        public bool Evaluate(RootScriptingContext context)
		{
			// Both children are evaluated before the null check, so DoesContain still runs when
			// the collection turns out to be null.
			ICollection<T> collection = Collection.Evaluate(context);
			T contains = DoesContain.Evaluate(context);

			if(collection == null)
				return false;

			// Equality comes from the concrete collection: a list compares with the default
			// equality comparer, and a hash set uses its own comparer.
			return collection.Contains(contains);
		}

        public IEvaluator<bool> MakeInstanceOf()
        {
            return new Eval_Collection_Contains<T>();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 2;
           
            // Offset +1 is Collection and offset +2 is DoesContain, the order
            // RetrieveSerializableAtoms adds them in. totalChildren = 2 tells the caller how many
            // following atoms belong to this node.
            Collection = (IEvaluator<ICollection<T>>)thisNode.ValueAtOffset(currentIndex + 1);
            DoesContain = (IEvaluator<T>)thisNode.ValueAtOffset(currentIndex + 2);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Collection);
            traceResult.Add(DoesContain);
        }
    }
}
