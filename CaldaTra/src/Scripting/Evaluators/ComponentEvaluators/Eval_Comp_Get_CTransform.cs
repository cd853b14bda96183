/*
 * Evaluates an entity input and returns that entity's CTransform component, or null when the
 * entity has none. The indexer exposes the entity evaluator as slot 0. RetrieveSerializableAtoms
 * writes it into the atom list, and ReconstructFromAtoms reads it back from the next offset, so
 * the two must agree on count and order.
 */
using ProtoBuf;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	/// <summary>
	/// Scripting node that looks up the entity's CTransform component; input slot 0 is the entity
	/// evaluator.
	/// </summary>
	[ProtoContract]
	public class Eval_Comp_Get_CTransform : IEvaluator<CTransform>, ISerializableAtom
	{
        public Type META_OutputType => typeof(CTransform);

        /// <summary>
        /// Lists the value type the input produces, while slot 0 itself holds an
        /// IEvaluator&lt;EntityBase&gt;.
        /// </summary>
        public Type[] META_InputTypes => new Type[] { typeof(EntityBase) };


        /// <summary>
        /// Only index 0 is valid; any other index throws NotSupportedException on both get and set.
        /// </summary>
        public IEvaluator this[int index]
        {
            get
            {
                if (index == 0) return Entity;

                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                if (index == 0)
                {
                    // The cast throws InvalidCastException if the value is not an
                    // IEvaluator<EntityBase>.
                    Entity = (IEvaluator<EntityBase>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        public IEvaluator<EntityBase> Entity { get; set; }

        public Eval_Comp_Get_CTransform()
        {
        }

        public Eval_Comp_Get_CTransform(IEvaluator<EntityBase> entity)
        {
            Entity = entity;
        }

        public CTransform Evaluate(RootScriptingContext context)
		{
			// Entity must be assigned before Evaluate runs, because it is called here without a
			// null check.
			EntityBase entity = Entity.Evaluate(context);

			// An entity lacking a transform yields null instead of an exception.
			return entity.GetComponent<CTransform>()?.Ref;
		}

        public IEvaluator<CTransform> MakeInstanceOf()
        {
            // Returns a node with no Entity, so slot 0 has to be filled through the indexer before
            // evaluation.
            return new Eval_Comp_Get_CTransform();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // Adds exactly one atom, matching the count of one that ReconstructFromAtoms reports.
            traceResult.Add(Entity);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Exactly one child atom, the entity evaluator, directly follows this node when
            // rebuilt.
            totalChildren = 1;
           
            Entity = (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }
}
