/*
 * Reads whether a ground-aware component reports being grounded, as a boolean node in a tree of
 * script evaluators. Its single child evaluator supplies the component each time Evaluate runs.
 * The indexer exposes that child at slot 0 so tree-walking code can read or replace it, and the
 * atom methods flatten and rebuild it for serialization.
 */
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;
using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.ComponentEvaluators;

public class Eval_Comp_CGroundAware_IsGrounded : IEvaluator<bool>, ISerializableAtom
{
    public Type META_OutputType => typeof(bool);
    public Type[] META_InputTypes => new[] { typeof(CGroundAware) };
    
    public IEvaluator this[int index]
    {
        get => index switch { 0 => GroundAware, _ => throw new NotSupportedException($"IEvaluator get Index {index}")};
        // The discard lets the setter use a switch expression; slot 0 casts the incoming
        // evaluator, so a wrong type throws InvalidCastException.
        set => _ = index switch { 0 => GroundAware = (IEvaluator<CGroundAware>)value, _ => throw new NotSupportedException($"IEvaluator set Index {index}")};
    }
    
    public IEvaluator<CGroundAware> GroundAware { get; set; }

    public Eval_Comp_CGroundAware_IsGrounded() { }
    public Eval_Comp_CGroundAware_IsGrounded(IEvaluator<CGroundAware> groundAware) => GroundAware = groundAware;
    
    /// <summary>
    /// A missing ground-aware component reads as not grounded.
    /// </summary>
    public bool Evaluate(RootScriptingContext context)
    {
        CGroundAware gaware = GroundAware.Evaluate(context);
        // Short-circuiting keeps IsGrounded from being read on a null component.
        return gaware != null && gaware.IsGrounded;
    }

    /// <summary>
    /// Creates a node with no child, so GroundAware must be assigned before Evaluate is called.
    /// </summary>
    public IEvaluator<bool> MakeInstanceOf() => new Eval_Comp_CGroundAware_IsGrounded();

    /// <summary>
    /// One child, stored in the node right after this one; the order must match
    /// RetrieveSerializableAtoms.
    /// </summary>
    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 1;
        GroundAware = (IEvaluator<CGroundAware>)thisNode.ValueAtOffset(currentIndex + 1);
    }

    public void RetrieveSerializableAtoms(List<object> traceResult) => traceResult.Add(GroundAware);
}
