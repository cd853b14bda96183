/*
 * Returns the entity that owns the current scripting state, found by looking up the entity
 * scripting context inside the root context. It takes no child evaluators. So META_InputTypes is
 * empty, the indexer rejects every index, and it does not implement ISerializableAtom.
 */
using Microsoft.Xna.Framework;
using System;
using ProtoBuf;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators
{
	[ProtoContract]
	public class Eval_Entity_Get_StateContext : IEvaluator<EntityBase>
	{
        public Type META_OutputType => typeof(EntityBase);

        public Type[] META_InputTypes => new Type[] { };

        public IEvaluator this[int index]
        {
            get
            {
                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        public Eval_Entity_Get_StateContext()
        {
        }

        public EntityBase Evaluate(RootScriptingContext context)
        {
            EntityScriptingContext entityContext = context.Context<EntityScriptingContext>();
            return entityContext.Entity;
        }

        /// <summary>
        /// The new instance is ready to evaluate at once, since there are no children to fill.
        /// </summary>
        public IEvaluator<EntityBase> MakeInstanceOf()
        {
            return new Eval_Entity_Get_StateContext();
        }
    }
}
