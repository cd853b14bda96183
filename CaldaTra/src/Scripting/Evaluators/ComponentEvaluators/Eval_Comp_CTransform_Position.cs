/*
 * Script-tree node that returns the Position Vector3 of a CTransform component produced by one
 * child evaluator. When the child yields null, Evaluate returns Vector3.Zero. Slot 0 holds that
 * child for indexing, and it is the one atom written and read back during serialization.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using Microsoft.Xna.Framework;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_CTransform_Position : IEvaluator<Vector3>, ISerializableAtom
{
    public Type META_OutputType => typeof(Vector3);
    public Type[] META_InputTypes => new[] { typeof(CTransform) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => TransformComponent, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => TransformComponent = (IEvaluator<CTransform>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }
    
    public IEvaluator<CTransform> TransformComponent { get; set; }

    public Eval_Comp_CTransform_Position() { }
    public Eval_Comp_CTransform_Position(IEvaluator<CTransform> healthComponent) => TransformComponent = healthComponent;
    
    public Vector3 Evaluate(RootScriptingContext context)
    {
        CTransform transform = TransformComponent.Evaluate(context);
        // Vector3.Zero is the fallback for a missing transform, so callers get the world origin
        // and not an exception.
        return transform != null ? transform.Position : Vector3.Zero;
    }

    public IEvaluator<Vector3> MakeInstanceOf() => new Eval_Comp_CTransform_Position();

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 1;
        // One child is restored, matching the single entry that RetrieveSerializableAtoms adds.
        TransformComponent = (IEvaluator<CTransform>)thisNode.ValueAtOffset(currentIndex + 1);
    }

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(TransformComponent);
}
