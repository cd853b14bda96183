/*
 * Script-tree node that reads the FacingDirection Vector2 from a C2DTransformExtras component. It
 * gets that component by running its one child evaluator against the shared RootScriptingContext.
 * If the child yields null, Evaluate returns Vector2.Zero instead. The indexer,
 * RetrieveSerializableAtoms and ReconstructFromAtoms all work on that same single child slot, so
 * serialization writes one atom and reconstruction reads one back.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using Microsoft.Xna.Framework;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_C2DTransformExtras_FacingDirection : IEvaluator<Vector2>, ISerializableAtom
{
    public Type META_OutputType => typeof(Vector2);
    public Type[] META_InputTypes => new[] { typeof(C2DTransformExtras) };
    
    /// <summary>
    /// Slot 0 is the only child slot, and any other index throws NotSupportedException. Setting
    /// slot 0 with an evaluator of another output type fails the cast.
    /// </summary>
    public IEvaluator this[int index]
    {
        get => index switch { 0 => TransformExtrasComponent, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => TransformExtrasComponent = (IEvaluator<C2DTransformExtras>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }
    
    public IEvaluator<C2DTransformExtras> TransformExtrasComponent { get; set; }

    public Eval_Comp_C2DTransformExtras_FacingDirection() {}
    public Eval_Comp_C2DTransformExtras_FacingDirection(IEvaluator<C2DTransformExtras> transformExtrasComponent) => TransformExtrasComponent = transformExtrasComponent;
    
    public Vector2 Evaluate(RootScriptingContext context)
    {
        C2DTransformExtras extra = TransformExtrasComponent.Evaluate(context);
        return extra != null ? extra.FacingDirection : Vector2.Zero;
    }

    public IEvaluator<Vector2> MakeInstanceOf() => new Eval_Comp_C2DTransformExtras_FacingDirection();

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        // This count matches the one atom that RetrieveSerializableAtoms adds, so the two methods
        // must change together.
        totalChildren = 1;
        TransformExtrasComponent = (IEvaluator<C2DTransformExtras>)thisNode.ValueAtOffset(currentIndex + 1);
    }

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(TransformExtrasComponent);
}
