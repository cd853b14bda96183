/*
 * Splits a sensor result into five outputs: the collider and entity found, the direction to what
 * was sensed, the distance, and the sensor's own direction. Each read evaluates the single wired
 * input again and returns one field of it, chosen by index. META_OUTPUTS_STATIC lists the same
 * indices and types as the switch arms use.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Physics;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Break_SensorResults : IExecGraphNode {

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	public Eval_Break_SensorResults() {
		AllWiredInputs = new() {
			null!,
		};
	}
	public Eval_Break_SensorResults(IExecGraphNode resultNode, uint resultIndex) : this() {
		this.SetInput(resultNode, resultIndex, 0);
	}


	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("SensorResult", typeof(SensorResult), 0),
	};

	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("ColliderFound", typeof(IComponentCollider), ColliderFound),
		new("EntityFound", typeof(EntityBase), EntityFound),
		new("DirectionToSensed", typeof(Vector2), DirectionToSensed),
		new("Distance", typeof(float), Distance),
		new("SensorDirection", typeof(Vector2), SensorDirection),
	};



	/// <summary>
	/// These indices are shared by the output descriptors and by the switch in GetOutputValueBase.
	/// Renumbering one without the other would return a field under the wrong name and type.
	/// </summary>
	public const int ColliderFound = 0;
	public const int EntityFound = 1;
	public const int DirectionToSensed = 2;
	public const int Distance = 3;
	public const int SensorDirection = 4;

	public IExecGraphNodeInput<SensorResult> Result => (IExecGraphNodeInput<SensorResult>)AllWiredInputs[0];

	/// <summary>
	/// Fetches the result once per call and returns one field, boxed as object for the Vector2 and
	/// float fields. For example, index 3 returns Distance and index 4 returns SensorDirection.
	/// Indices above 4 return null.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var sys = this.Result.GetValue(context);

		return index switch {

			ColliderFound => sys.ColliderFound,
			EntityFound => sys.EntityFound,
			DirectionToSensed => sys.DirectionToSensed,
			Distance => sys.Distance,
			SensorDirection => sys.SensorDirection,

			_ => null!, // shouldn't happen.
		};

	}

	/// <summary>
	/// Typed reads go through EvaluatorHelper, which receives this node and the requested index.
	/// </summary>
	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) 
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
