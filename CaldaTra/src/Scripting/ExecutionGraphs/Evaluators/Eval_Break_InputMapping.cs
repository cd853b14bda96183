/*
 * Reads an input mapping from its single wired input and, for a name fixed when the node is built,
 * returns either the axis map or the button entry for that name. Every call to GetOutputValueBase
 * pulls the upstream value again and then picks the output by index. Slot 0 must hold a wired
 * input before any output is read.
 */
using ProtoBuf;
using CaldaTra.Engine.Input;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Break_InputMapping : IExecGraphNode {

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	/// <summary>
	/// Set by the wiring constructor and used as the lookup key for both outputs.
	/// </summary>
	private string mappingName;

	public Eval_Break_InputMapping() {
		AllWiredInputs = new() {
			null!,
		};
	}
	/// <summary>
	/// Chains to the parameterless constructor first, so slot 0 exists before SetInput writes into
	/// it.
	/// </summary>
	public Eval_Break_InputMapping(string mappingName, IExecGraphNode systemProviderNode, uint systemProviderIndex) : this() {
		this.mappingName = mappingName;
		this.SetInput(systemProviderNode, systemProviderIndex, 0);
	}

	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("InputMapping", typeof(InputMapping), 0),
	};

	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("AxisMap", typeof(AxisMap), AxisMap),
		new("ButtonMap", typeof(ButtonMap), ButtonMap),
	};



	public const int AxisMap = 0;
	public const int ButtonMap = 1;

	public IExecGraphNodeInput<InputMapping> InputMapping => (IExecGraphNodeInput<InputMapping>)AllWiredInputs[0];

	/// <summary>
	/// Index 0 (AxisMap) calls GetAxisMap and index 1 (ButtonMap) calls GetButton, both with
	/// mappingName. Any other index returns null.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var map = this.InputMapping.GetValue(context);
		return index switch {

			AxisMap => map.GetAxisMap(this.mappingName),
			ButtonMap => map.GetButton(this.mappingName),

			_ => null!, // shouldn't happen.
		};

	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) 
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
