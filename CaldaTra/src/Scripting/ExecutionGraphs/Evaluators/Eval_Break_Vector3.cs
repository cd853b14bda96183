/*
 * Splits a Vector3 from its single wired input into its X, Y and Z floats, one output each. Every
 * read evaluates the input again and returns the component selected by the index, boxed as object.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Break_Vector3 : IExecGraphNode {

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	public Eval_Break_Vector3() {
		AllWiredInputs = new() {
			null!,
		};
	}
	/// <summary>
	/// Chains to this() to create slot 0, then wires the given node's output into it.
	/// </summary>
	public Eval_Break_Vector3(IExecGraphNode vectorNode, uint vectorIndex) : this() {
		this.SetInput(vectorNode, vectorIndex, 0);
	}

	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("Vector3", typeof(Vector3), 0),
	};

	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("X", typeof(float), PositionX),
		new("Y", typeof(float), PositionY),
		new("Z", typeof(float), PositionZ),
	};



	/// <summary>
	/// Output indices used both by the descriptors and by the switch, so the two must stay numbered
	/// alike.
	/// </summary>
	public const int PositionX = 0;
	public const int PositionY = 1;
	public const int PositionZ = 2;

	public IExecGraphNodeInput<Vector3> Vector => (IExecGraphNodeInput<Vector3>)AllWiredInputs[0];

	/// <summary>
	/// Returns one component per call, so reading all three through this method evaluates the input
	/// three times. For input (1, 2, 3), index 2 returns 3f. Index 3 and above return null.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var sys = this.Vector.GetValue(context);

		return index switch {

			PositionX => sys.X,
			PositionY => sys.Y,
			PositionZ => sys.Z,

			_ => null!, // shouldn't happen.
		};

	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
