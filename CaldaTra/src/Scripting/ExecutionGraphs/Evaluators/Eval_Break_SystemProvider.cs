/*
 * Looks up engine systems from a system provider and offers four of them as outputs: input, asset
 * cache, audio manager and engine system. The provider comes from input slot 0 and is evaluated on
 * every read. The index picks which type argument GetSystem is called with, and the output
 * descriptors and constants share those indices.
 */
using ProtoBuf;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators;

[ProtoContract]
public class Eval_Break_SystemProvider : IExecGraphNode {

	[ProtoMember(1)]
	public uint NodeId { get; set; }

	public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

	public Eval_Break_SystemProvider() {
		AllWiredInputs = new() {
			null!,
		};
	}
	/// <summary>
	/// Chains to this() so the single slot exists, then wires the given upstream output into input
	/// 0.
	/// </summary>
	public Eval_Break_SystemProvider(IExecGraphNode systemProviderNode, uint systemProviderIndex) : this() {
		this.SetInput(systemProviderNode, systemProviderIndex, 0);
	}

	public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
	public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
		new("SystemProvider", typeof(ISystemProvider), 0),
	};

	public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;
	public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
		new("InputSystem", typeof(IInputSystem), InputSystem),
		new("AssetCache", typeof(IAssetCacheSystem), AssetCache),
		new("AudioManager", typeof(IAudioManagerSystem), AudioManager),
		new("EngineSystem", typeof(IEngineSystem), EngineSystem),
	};



	/// <summary>
	/// Output indices. Each one also selects the interface type passed to GetSystem below, so the
	/// descriptor type and the returned system match.
	/// </summary>
	public const int InputSystem = 0;
	public const int AssetCache = 1;
	public const int AudioManager = 2;
	public const int EngineSystem = 3;

	public IExecGraphNodeInput<ISystemProvider> SystemProvider => (IExecGraphNodeInput<ISystemProvider>)AllWiredInputs[0];

	/// <summary>
	/// No result is kept between calls, so each read asks the provider again; for example, index 2
	/// calls GetSystem&lt;IAudioManagerSystem&gt;(). Indices outside 0 to 3 return null, after the
	/// provider has still been evaluated.
	/// </summary>
	public object GetOutputValueBase(uint index, RootScriptingContext context) {
		var sys = this.SystemProvider.GetValue(context);
		return index switch {

			InputSystem => sys.GetSystem<IInputSystem>(),
			AssetCache => sys.GetSystem<IAssetCacheSystem>(),
			AudioManager => sys.GetSystem<IAudioManagerSystem>(),
			EngineSystem => sys.GetSystem<IEngineSystem>(),

			_ => null!, // shouldn't happen.
		};

	}

	public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

	public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

	public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
		=> EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
}
