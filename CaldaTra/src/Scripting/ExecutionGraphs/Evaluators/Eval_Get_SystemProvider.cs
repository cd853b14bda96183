/*
 * Graph node with no inputs that returns the ISystemProvider held by the current
 * RootScriptingContext as its only output, read again on each call.
 */
using System.Collections.Generic;
using ProtoBuf;

using CaldaTra.Engine.Systems;

using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Get_SystemProvider : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("SystemProvider", typeof(ISystemProvider), 0),
		};
        
        /// <summary>
        /// Index of that output, matching META_OUTPUTS_STATIC.
        /// </summary>
        public const int SystemProvider = 0;

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        

        public Eval_Get_SystemProvider()
        {
            // There are no input slots, so SetInput and ClearInput always return early in
            // EvaluatorHelper.
            AllWiredInputs = new List<IExecGraphNodeInput> {
				
			};
        }
		

        /// <summary>
        /// Index 0 returns whatever context.SystemProvider holds at that moment, and any other
        /// index returns null.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            switch (index)
			{
				case 0:
					return context.SystemProvider;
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
