/*
 * Implements the execution-graph node interface, but input wiring, the wired-input list and output
 * reads all throw NotSupportedException. Only NodeId and the two metadata getters return without
 * throwing.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs
{
	public class BaseExecutionGraphNode : IExecGraphNode
	{
		public MetaExecGraphNodeInput[] META_Inputs { get; } // !All inheriting classes need to shadow this.
		public MetaExecGraphNodeOutput[] META_Outputs { get; } // !All inheriting classes need to shadow this.

		public uint NodeId { get; set; }
		public List<IExecGraphNodeInput> AllWiredInputs => throw new NotSupportedException();

		/// <summary>
		/// Both the generic and the non-generic output reads throw, so any graph evaluation that
		/// asks an instance of this class for a value fails.
		/// </summary>
		public T GetOutputValue<T>(uint index, RootScriptingContext context)
		{
			throw new NotSupportedException();
		}

		public object GetOutputValueBase(uint index, RootScriptingContext context)
		{
			throw new NotSupportedException();
		}

		public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
		{
			throw new NotSupportedException();
		}

		public void ClearInput(uint inputIndex)
		{
			throw new NotSupportedException();
		}
	}
}
