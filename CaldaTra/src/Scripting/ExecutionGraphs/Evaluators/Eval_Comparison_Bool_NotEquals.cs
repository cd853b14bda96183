/*
 * Returns whether two booleans from input slots 0 and 1 differ, as the node's only output; on
 * bools this matches exclusive or. Each read evaluates left, then right.
 */
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Comparison_Bool_NotEquals : IExecGraphNode {

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	/// <summary>
	/// Sizes the slot list to the two declared inputs. Both slots stay null until SetInput fills
	/// them, and reading the node before then throws when the null slot is dereferenced.
	/// </summary>
	public Eval_Comparison_Bool_NotEquals() {
		AllWiredInputs = new() {
			null!, null!,
		};
	}
	public Eval_Comparison_Bool_NotEquals(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this() {
		this.SetInput(leftNode, leftIndex, 0);
		this.SetInput(rightNode, rightIndex, 1);
	}

	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("Left", typeof(bool), 0),
		new("Right", typeof(bool), 1),
	};


	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("Result", typeof(bool), 0),
	};

	public IExecGraphNodeInput<bool> Left => (IExecGraphNodeInput<bool>)AllWiredInputs[0];
	public IExecGraphNodeInput<bool> Right => (IExecGraphNodeInput<bool>)AllWiredInputs[1];


	/// <summary>
	/// Ignores the index, so any index gives the same result. False and true give true; true and
	/// true give false.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var left = this.Left.GetValue(context);
		var right = this.Right.GetValue(context);
		return left != right;
	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
