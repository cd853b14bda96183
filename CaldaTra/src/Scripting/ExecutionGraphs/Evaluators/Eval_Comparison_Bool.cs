/*
 * Compares two booleans from input slots 0 and 1 and offers equality and inequality as two
 * outputs. On every read both inputs are evaluated, left before right, and the index then picks
 * which comparison to return as a boxed bool.
 */
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Comparison_Bool : IExecGraphNode {
	/// <summary>
	/// Output indices, declared ahead of the descriptors that reference them: Equal is 0 and
	/// NotEquals is 1.
	/// </summary>
	public const int Equal = 0;
	public const int NotEquals = 1;

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	/// <summary>
	/// Creates two empty slots, one per descriptor in META_INPUTS_STATIC, so SetInput can address
	/// indices 0 and 1.
	/// </summary>
	public Eval_Comparison_Bool() {
		AllWiredInputs = new() {
			null!, null!,
		};
	}
	public Eval_Comparison_Bool(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this() {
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
		new("Equals", typeof(bool), Equal),
		new("NotEquals", typeof(bool), NotEquals),
	};

	public IExecGraphNodeInput<bool> Left => (IExecGraphNodeInput<bool>)AllWiredInputs[0];
	public IExecGraphNodeInput<bool> Right => (IExecGraphNodeInput<bool>)AllWiredInputs[1];


	/// <summary>
	/// Example: with left true and right false, index 0 gives false and index 1 gives true. Any
	/// other index still evaluates both inputs and then returns null.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var left = this.Left.GetValue(context);
		var right = this.Right.GetValue(context);
		return index switch {
			Equal => left == right,
			NotEquals => left != right,

			_ => null!, // shouldn't happen.
		};

	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) 
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
