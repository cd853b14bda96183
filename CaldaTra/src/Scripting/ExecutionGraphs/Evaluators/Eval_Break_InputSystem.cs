/*
 * Exposes the Mapping of an input system as the node's only output. The single input slot is
 * filled by the wiring constructor or by SetInput, and each read of output 0 pulls the input
 * system upstream again and returns its current Mapping.
 */
using ProtoBuf;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Break_InputSystem : IExecGraphNode {

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	/// <summary>
	/// Reserves one empty slot, matching the single entry in META_INPUTS_STATIC, so that SetInput
	/// can address index 0.
	/// </summary>
	public Eval_Break_InputSystem() {
		AllWiredInputs = new() {
			null!,
		};
	}
	public Eval_Break_InputSystem(IExecGraphNode systemProviderNode, uint systemProviderIndex) : this() {
		this.SetInput(systemProviderNode, systemProviderIndex, 0);
	}

	/// <summary>
	/// Returns the shared static array, so every instance sees the same descriptors, and changing
	/// an element affects all nodes of this type.
	/// </summary>
	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("InputSystem", typeof(IInputSystem), 0),
	};

	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("InputMapping", typeof(InputMapping), 0),
	};



	public const int InputMapping = 0;

	public IExecGraphNodeInput<IInputSystem> InputSystem => (IExecGraphNodeInput<IInputSystem>)AllWiredInputs[0];

	/// <summary>
	/// Index 0 returns sys.Mapping and any other index returns null. The input is evaluated first
	/// in every case, so an unwired slot 0 throws before the index is checked.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var sys = this.InputSystem.GetValue(context);
		return index switch {

			InputMapping => sys.Mapping,

			_ => null!, // shouldn't happen.
		};

	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
