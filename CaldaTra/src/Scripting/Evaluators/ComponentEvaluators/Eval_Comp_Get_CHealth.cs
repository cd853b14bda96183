/*
 * Fetches an entity's health component so scripts can work with it. The entity comes from the
 * single child evaluator, indexer slot 0, and Evaluate returns the Ref of that entity's CHealth
 * component. The child travels through serialization as the one atom after this node, in the pair
 * RetrieveSerializableAtoms and ReconstructFromAtoms.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	[ProtoContract]
	public class Eval_Comp_Get_CHealth : IEvaluator<CHealth>, ISerializableAtom
	{
        public Type META_OutputType => typeof(CHealth);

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

        public Eval_Comp_Get_CHealth()
        {
        }

        public Eval_Comp_Get_CHealth(IEvaluator<EntityBase> entity)
        {
            Entity = entity;
        }

        public CHealth Evaluate(RootScriptingContext context)
		{
			EntityBase entity = Entity.Evaluate(context);

			// A missing component gives null from GetComponent, and the null-conditional operator
			// turns that into a null result instead of an exception.
			return entity.GetComponent<CHealth>()?.Ref;
		}

        /// <summary>
        /// The returned instance is childless, and Entity must be assigned before Evaluate is
        /// called.
        /// </summary>
        public IEvaluator<CHealth> MakeInstanceOf()
        {
            return new Eval_Comp_Get_CHealth();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Entity);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // totalChildren = 1, and the lone child is read at offset +1.
            totalChildren = 1;
           
            Entity = (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }
}
