/*
 * Exposes four members of the StateMachineScriptingContext registered on the current
 * RootScriptingContext as graph outputs: CurrentStateDurationInSeconds, StateInitialPosition,
 * CurrentBehavior and Behaviors. The node takes no inputs. Every read looks the context up again
 * by its type, so the outputs follow whatever context is registered at that moment.
 */
using System.Collections.Generic;
using ProtoBuf;

using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Break_ScriptingContext_StateMachine : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("StateDurationSeconds", typeof(float), 0),
			new MetaExecGraphNodeOutput("InitialStatePosition", typeof(Microsoft.Xna.Framework.Vector3), 1),
			new MetaExecGraphNodeOutput("CurrentBehavior", typeof(Behavior), 2),
			new MetaExecGraphNodeOutput("Behaviors", typeof(Dictionary<Behavior.Group, List<Behavior>>), 3),
		};
        
        /// <summary>
        /// These constants repeat the output indices in META_OUTPUTS_STATIC, and renumbering one
        /// list without the other makes callers read the wrong value.
        /// </summary>
        public const int StateDurationSeconds = 0;
        public const int InitialStatePosition = 1;
        public const int CurrentBehavior = 2;
        public const int Behaviors = 3;

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        

        public Eval_Break_ScriptingContext_StateMachine()
        {
            // Empty because no inputs are declared, so SetInput and ClearInput never change it.
            AllWiredInputs = new List<IExecGraphNodeInput> {
				
			};
        }
		

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // Returns null when the context is missing or has another type, or for indices above
            // 3. Values come back boxed, so GetOutputValue<T> needs T to be exactly the stored
            // type, and a null result read as a value type throws.
            if (context.RegisteredContexts.TryGetValue(typeof(StateMachineScriptingContext), out IScriptingContext tempContext))
			{
				if (tempContext is StateMachineScriptingContext returnContext)
				{
					switch (index)
					{
						case 0:
							return returnContext.CurrentStateDurationInSeconds;
						case 1:
							return returnContext.StateInitialPosition;
						case 2:
							return returnContext.CurrentBehavior;
						case 3:
							return returnContext.Behaviors;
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
