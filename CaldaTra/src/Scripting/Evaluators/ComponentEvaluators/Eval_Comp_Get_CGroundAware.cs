/*
 * Fetches an entity's CGroundAware component for script use. The single child evaluator, reachable
 * as indexer slot 0, produces the entity, and Evaluate returns the Ref of that entity's
 * CGroundAware component. That child is the only atom emitted by RetrieveSerializableAtoms and the
 * only one read back by ReconstructFromAtoms.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	[ProtoContract]
	public class Eval_Comp_Get_CGroundAware : IEvaluator<CGroundAware>, ISerializableAtom
	{
        public Type META_OutputType => typeof(CGroundAware);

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

        public Eval_Comp_Get_CGroundAware()
        {
        }

        public Eval_Comp_Get_CGroundAware(IEvaluator<EntityBase> entity)
        {
            Entity = entity;
        }

        public CGroundAware Evaluate(RootScriptingContext context)
		{
			EntityBase entity = Entity.Evaluate(context);

			// If the entity has no such component, GetComponent's null result passes through the
			// null-conditional operator and Evaluate returns null.
			return entity.GetComponent<CGroundAware>()?.Ref;
		}

        /// <summary>
        /// Returns an instance with no Entity child, which must be set through the indexer or
        /// ReconstructFromAtoms before evaluation.
        /// </summary>
        public IEvaluator<CGroundAware> MakeInstanceOf()
        {
            return new Eval_Comp_Get_CGroundAware();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Entity);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // One child atom follows this node, read at offset +1 to match the single entry added
            // during tracing.
            totalChildren = 1;
           
            Entity = (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }
}
