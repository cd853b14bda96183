/*
 * Fetches the transform-extras component from an entity, as a node in the script evaluator tree. A
 * child evaluator yields the entity, and Evaluate asks it for the component and unwraps its Ref.
 * The indexer exposes that child at slot 0, the META_ properties declare input and output types,
 * and the atom methods flatten and restore the child in the same order.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_Get_C2DTransformExtras : IEvaluator<C2DTransformExtras>, ISerializableAtom 
{
    public Type META_OutputType => typeof(C2DTransformExtras);
    /// <summary>
    /// The single declared input lines up with the child at index 0.
    /// </summary>
    public Type[] META_InputTypes => new[] { typeof(EntityBase) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => Entity, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => Entity = (IEvaluator<EntityBase>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }

    public IEvaluator<EntityBase> Entity { get; set; }
    
    public Eval_Comp_Get_C2DTransformExtras() {}
    public Eval_Comp_Get_C2DTransformExtras(IEvaluator<EntityBase> entity) => Entity = entity;

    /// <summary>
    /// Returns null when the entity has no transform-extras component; the facing-direction
    /// evaluator then falls back to zero.
    /// </summary>
    public C2DTransformExtras Evaluate(RootScriptingContext context)
    {
        EntityBase ebase = Entity.Evaluate(context);
        // The null-conditional yields null instead of throwing when GetComponent finds nothing;
        // otherwise the wrapper's Ref is returned.
        return ebase.GetComponent<C2DTransformExtras>()?.Ref;
    }
    
    /// <summary>
    /// Creates a node with Entity unset, so the child must be assigned before Evaluate is called.
    /// </summary>
    public IEvaluator<C2DTransformExtras> MakeInstanceOf() => new Eval_Comp_Get_C2DTransformExtras();

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(Entity);

    /// <summary>
    /// One child, stored in the node right after this one; the order must match
    /// RetrieveSerializableAtoms.
    /// </summary>
    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 1;
        Entity =  (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
    }
}
