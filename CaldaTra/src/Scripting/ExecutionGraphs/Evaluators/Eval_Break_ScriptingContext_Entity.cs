/*
 * Exposes the entity held by the EntityScriptingContext registered on the current
 * RootScriptingContext as the output of a graph node with no inputs. GetOutputValueBase looks that
 * context up by its type on every call, and GetOutputValue<T> casts the result through
 * EvaluatorHelper.
 */
using System.Collections.Generic;
using ProtoBuf;

using CaldaTra.Engine.Entities;

using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Break_ScriptingContext_Entity : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("Entity", typeof(EntityBase), 0),
		};
        
        /// <summary>
        /// Named index of the single output, matching the index declared in META_OUTPUTS_STATIC.
        /// </summary>
        public const int Entity = 0;

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        

        public Eval_Break_ScriptingContext_Entity()
        {
            // The list has no slots because no inputs are declared, so SetInput and ClearInput
            // always return early in EvaluatorHelper.
            AllWiredInputs = new List<IExecGraphNodeInput> {
				
			};
        }
		

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // Yields null when no EntityScriptingContext is registered, when the registered object
            // has another type, or for any index but 0. Reading that null through
            // GetOutputValue<T> with a value-type T throws NullReferenceException on unboxing.
            if (context.RegisteredContexts.TryGetValue(typeof(EntityScriptingContext), out IScriptingContext tempContext))
			{
				if (tempContext is EntityScriptingContext returnContext)
				{
					switch (index)
					{
						case 0:
							return returnContext.Entity;
					}
				}
			}
			
            return null;
        }

        public T GetOutputValue<T>(uint index, RootScriptingContext context)
        {
            return EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        }

        public void ClearInput(uint inputIndex)
        {
            EvaluatorHelper.ClearInputHelper(this, inputIndex);
        }

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
        {
            EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
        }
    }
}
