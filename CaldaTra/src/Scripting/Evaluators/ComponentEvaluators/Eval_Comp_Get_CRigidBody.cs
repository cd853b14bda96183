/*
 * Script-tree node that fetches the CRigidBody component from an entity supplied by one child
 * evaluator. It returns null when the entity lacks that component. The single child sits in slot 0
 * for the indexer and travels as one atom through serialization.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_Get_CRigidBody : IEvaluator<CRigidBody>, ISerializableAtom 
{
    public Type META_OutputType => typeof(CRigidBody);
    public Type[] META_InputTypes => new[] { typeof(EntityBase) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => Entity, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => Entity = (IEvaluator<EntityBase>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }

    public IEvaluator<EntityBase> Entity { get; set; }
    
    public Eval_Comp_Get_CRigidBody() {}
    public Eval_Comp_Get_CRigidBody(IEvaluator<EntityBase> entity) => Entity = entity;

    public CRigidBody Evaluate(RootScriptingContext context)
    {
        EntityBase ebase = Entity.Evaluate(context);
        // The null-conditional turns a missing component into a null result. Downstream nodes such
        // as the velocity reader then fall back to their zero value.
        return ebase.GetComponent<CRigidBody>()?.Ref;
    }
    
    public IEvaluator<CRigidBody> MakeInstanceOf() => new Eval_Comp_Get_CRigidBody();

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(Entity);

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 1;
        Entity =  (IEvaluator<EntityBase>)thisNode.ValueAtOffset(currentIndex + 1);
    }
}
