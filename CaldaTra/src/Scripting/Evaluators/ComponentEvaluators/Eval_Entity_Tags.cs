/*
 * Reads the tag set of an entity supplied by a child evaluator, producing a value whose type fits
 * Eval_SensorResults_CheckForTag's TagToCheck child. The entity evaluator is indexer slot 0 and
 * the single serialized atom after this node.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	[ProtoContract]
	public class Eval_Entity_Tags : IEvaluator<EntityTags>, ISerializableAtom
	{
        public Type META_OutputType => typeof(EntityTags);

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

        public Eval_Entity_Tags()
        {
        }

        public Eval_Entity_Tags(IEvaluator<EntityBase> entity)
        {
            Entity = entity;
        }

        public EntityTags Evaluate(RootScriptingContext context)
		{
			EntityBase entity = Entity.Evaluate(context);

			// A null entity yields EntityTags.None instead of throwing.
			if(entity != null)
				return entity.Tags;
			
			return EntityTags.None;
		}

        /// <summary>
        /// Returns an instance with no child, so Entity must be assigned before evaluation.
        /// </summary>
        public IEvaluator<EntityTags> MakeInstanceOf()
        {
            return new Eval_Entity_Tags();
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // One child atom follows this node, read at offset +1 to match the single entry
            // RetrieveSerializableAtoms adds.
            totalChildren = 1;
           
            Entity = (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Entity);
        }
    }
}
