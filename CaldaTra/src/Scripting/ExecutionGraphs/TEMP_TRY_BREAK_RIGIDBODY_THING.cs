/*
 * Graph node that outputs three properties of the rigid body fed into its first wired input. Each
 * output request evaluates that input against the scripting context, then picks the property by
 * output index. Wiring and unwiring an input are handed to the shared evaluator helper.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs
{
	public class TEMP_TRY_BREAK_RIGIDBODY_THING : IExecGraphNode
	{
		public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[0];

		public MetaExecGraphNodeInput[] META_Inputs { get; }
		public MetaExecGraphNodeOutput[] META_Outputs { get; }

		public uint NodeId { get; set; }

		/// <summary>
		/// Indexed by input slot: slot 0 must hold the rigid-body input, or RigidBody and every
		/// output read fail.
		/// </summary>
		private List<IExecGraphNodeInput> allWiredInputs;

		// !Use these instead of the base getter to have them type safe!

		public IExecGraphNodeInput<CRigidBody> RigidBody =>
			(IExecGraphNodeInput<CRigidBody>)(object)this.allWiredInputs[0];

		public List<IExecGraphNodeInput> AllWiredInputs
			=> this.allWiredInputs;

		public T GetOutputValue<T>(uint index, RootScriptingContext context)
		{
			// The boxed property is cast directly, so T must match the type of the property chosen
			// by the index.
			return (T)GetOutputValueBase(index, context);
		}

		public object GetOutputValueBase(uint index, RootScriptingContext context)
		{
			// The input is evaluated before the index is checked, so even an unknown index causes
			// this evaluation.
			var rigidBodyVal = this.RigidBody.GetValue(context);

			switch (index)
			{
				case 0: // Velocity
					return rigidBodyVal.Velocity;
				case 1: // Mass
					return rigidBodyVal.Mass;
				case 2: // IsAwake
					return rigidBodyVal.IsAwake;
				default: break;
			}

			// Index 3 and above fall through to here and yield null.
			return null;
		}

		public void ClearInput(uint inputIndex) => Evaluators.EvaluatorHelper.ClearInputHelper(this, inputIndex);

		public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
			=> Evaluators.EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
	}
}
