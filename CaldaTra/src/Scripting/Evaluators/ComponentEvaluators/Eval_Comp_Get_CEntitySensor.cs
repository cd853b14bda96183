/*
 * Fetches an entity's sensor component for use in scripts. The single child evaluator, indexer
 * slot 0, yields the entity; Evaluate asks that entity for CEntitySensor and returns the
 * component's Ref. The child is serialized as the one atom after this node, written by
 * RetrieveSerializableAtoms and restored by ReconstructFromAtoms.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	[ProtoContract]
	public class Eval_Comp_Get_CEntitySensor : IEvaluator<CEntitySensor>, ISerializableAtom
	{
        public Type META_OutputType => typeof(CEntitySensor);

        public Type[] META_InputTypes => new Type[] { typeof(EntityBase) };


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
                    Entity = (IEvaluator<EntityBase>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        public IEvaluator<EntityBase> Entity { get; set; }

        public Eval_Comp_Get_CEntitySensor()
        {
        }

        public Eval_Comp_Get_CEntitySensor(IEvaluator<EntityBase> entity)
        {
            Entity = entity;
        }

        public CEntitySensor Evaluate(RootScriptingContext context)
		{
			EntityBase entity = Entity.Evaluate(context);

			// When GetComponent yields null, the null-conditional operator makes the result null,
			// so callers must handle an entity without this component.
			return entity.GetComponent<CEntitySensor>()?.Ref;
		}

        /// <summary>
        /// The new instance has no Entity, which must be supplied before Evaluate runs.
        /// </summary>
        public IEvaluator<CEntitySensor> MakeInstanceOf()
        {
            return new Eval_Comp_Get_CEntitySensor();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Entity);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Exactly one child atom belongs to this node, taken from offset +1.
            totalChildren = 1;
           
            Entity = (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }
}
