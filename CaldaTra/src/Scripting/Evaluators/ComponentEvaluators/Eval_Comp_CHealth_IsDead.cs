/*
 * Script-tree node that turns a CHealth component, given by one child evaluator, into a bool read
 * from its IsDead flag. The child is evaluated against the RootScriptingContext on every call. Its
 * one slot is shared by the indexer, RetrieveSerializableAtoms and ReconstructFromAtoms.
 */
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

[ProtoContract]
public class Eval_Comp_CHealth_IsDead : IEvaluator<bool>, ISerializableAtom
{
    public Type META_OutputType => typeof(bool);
    public Type[] META_InputTypes => new[] { typeof(CHealth) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => HealthComponent, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        set => _ = index switch { 0 => HealthComponent = (IEvaluator<CHealth>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }
    
    public IEvaluator<CHealth> HealthComponent { get; set; }

    public Eval_Comp_CHealth_IsDead() { }
    public Eval_Comp_CHealth_IsDead(IEvaluator<CHealth> healthComponent) => HealthComponent = healthComponent;
    
    public bool Evaluate(RootScriptingContext context)
    {
        CHealth healther = HealthComponent.Evaluate(context);
        // A null component counts as not dead. The && short-circuits, so IsDead is only read when
        // a component exists.
        return healther != null && healther.IsDead;
    }

    public IEvaluator<bool> MakeInstanceOf() => new Eval_Comp_CHealth_IsDead();

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 1;
        HealthComponent = (IEvaluator<CHealth>)thisNode.ValueAtOffset(currentIndex + 1);
    }

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(HealthComponent);
}
