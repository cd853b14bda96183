/*
 * Script-tree node that returns the Velocity Vector3 of a CRigidBody component supplied by one
 * child evaluator. Evaluate falls back to Vector3.Zero when the child gives null. The child is
 * stored in slot 0, which the indexer, RetrieveSerializableAtoms and ReconstructFromAtoms all use.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using Microsoft.Xna.Framework;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_CRigidBody_Velocity : IEvaluator<Vector3>, ISerializableAtom 
{
    public IEvaluator<CRigidBody> RigidBodyComponent { get; set; }
    public Type META_OutputType => typeof(Vector3);
    public Type[] META_InputTypes => new[] { typeof(CRigidBody) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => RigidBodyComponent, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => RigidBodyComponent = (IEvaluator<CRigidBody>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }

    public Eval_Comp_CRigidBody_Velocity() {}
    public Eval_Comp_CRigidBody_Velocity(IEvaluator<CRigidBody> rigidBodyComponent) => RigidBodyComponent = rigidBodyComponent;

    public Vector3 Evaluate(RootScriptingContext context)
    {
        var comp = RigidBodyComponent.Evaluate(context);
        // A null component reads as zero velocity. To a caller this looks the same as a body at
        // rest.
        return comp != null ? comp.Velocity : Vector3.Zero;
    }
    
    public IEvaluator<Vector3> MakeInstanceOf() => new Eval_Comp_CRigidBody_Velocity();

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 1;
        // The cast fails if the atom read back is not an IEvaluator<CRigidBody>.
        RigidBodyComponent = (IEvaluator<CRigidBody>)thisNode.ValueAtOffset(currentIndex + 1);
    }

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(RigidBodyComponent);
}
