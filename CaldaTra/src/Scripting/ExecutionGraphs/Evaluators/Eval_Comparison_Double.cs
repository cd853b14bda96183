/*
 * Compares two doubles from input slots 0 and 1 and exposes five results as separate bool outputs:
 * equal, greater than, greater or equal, less than, and less or equal. On each read both inputs
 * are evaluated in order, and the index chooses the operator.
 */
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Comparison_Double : IExecGraphNode {
	/// <summary>
	/// Output indices shared with META_OUTPUTS_STATIC and with the switch below, so all three must
	/// stay in step.
	/// </summary>
	public const int Equal = 0;
	public const int GreaterThan = 1;
	public const int GreaterThanEquals = 2;
	public const int LessThan = 3;
	public const int LessThanEquals = 4;

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	public Eval_Comparison_Double() {
		AllWiredInputs = new() {
			null!, null!,
		};
	}
	/// <summary>
	/// Wires left into slot 0 and right into slot 1, after this() has created both slots.
	/// </summary>
	public Eval_Comparison_Double(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this() {
		this.SetInput(leftNode, leftIndex, 0);
		this.SetInput(rightNode, rightIndex, 1);
	}

	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("Left", typeof(double), 0),
		new("Right", typeof(double), 1),
	};


	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("Equals", typeof(bool), Equal),
		new("GreaterThan", typeof(bool), GreaterThan),
		new("GreatherThanEquals", typeof(bool), GreaterThanEquals),
		new("LessThan", typeof(bool), LessThan),
		new("LessThanEquals", typeof(bool), LessThanEquals),
	};

	public IExecGraphNodeInput<double> Left => (IExecGraphNodeInput<double>)AllWiredInputs[0];
	public IExecGraphNodeInput<double> Right => (IExecGraphNodeInput<double>)AllWiredInputs[1];


	/// <summary>
	/// Equality is exact, with no tolerance. If either input is NaN, every arm yields false, so
	/// Equal, GreaterThanEquals and LessThanEquals are all false together. Example: left 2.5 and
	/// right 2.5 give true for indices 0, 2 and 4 and false for 1 and 3. Other indices return null.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var left = this.Left.GetValue(context);
		var right = this.Right.GetValue(context);
		return index switch {
			Equal => left == right,
			GreaterThan => left > right,
			GreaterThanEquals => left >= right,
			LessThan => left < right,
			LessThanEquals => left <= right,

			_ => null!, // shouldn't happen.
		};

	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) 
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
