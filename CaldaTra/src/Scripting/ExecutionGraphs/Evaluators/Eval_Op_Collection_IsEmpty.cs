/*
 * Graph node that reads one collection from the node wired into its single input and reports, as a
 * bool, whether that collection holds no items. GetOutputValueBase pulls the input afresh under
 * the given RootScriptingContext on each call, with nothing cached. The typed output and the
 * wiring calls defer to EvaluatorHelper.
 */
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
  [ProtoContract]
  public class Eval_Op_Collection_IsEmpty<T> : IExecGraphNode
  {
    /// <summary>
    /// Output slot index of the bool result, matching the single entry in META_OUTPUTS_STATIC.
    /// </summary>
    public const int IsEmpty = 0;

    [ProtoMember(1)]
    public uint NodeId { get; set; }
    public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

    public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
    public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

    /// <summary>
    /// Slot 0 is cast on every read, so whatever is wired there must supply ICollection&lt;T&gt;
    /// for this same T.
    /// </summary>
    public IExecGraphNodeInput<ICollection<T>> Collection => (IExecGraphNodeInput<ICollection<T>>)AllWiredInputs[0];

    public Eval_Op_Collection_IsEmpty()
    {
      // One null slot for the single declared input, so slot 0 exists before SetInput fills it.
      AllWiredInputs = new List<IExecGraphNodeInput>() { null };
    }

    public Eval_Op_Collection_IsEmpty(IExecGraphNode collectionNode, uint collectionIndex) : this()
    {
      SetInput(collectionNode, collectionIndex, 0);
    }

    public object GetOutputValueBase(uint index, RootScriptingContext context)
    {
      // The input is pulled before the index is checked, so even an unknown index still evaluates
      // the upstream node.
      ICollection<T> col = Collection.GetValue(context);

      switch (index)
      {
        // A Count of 0 gives true; a list of three items gives false.
        case 0: return col.Count == 0;
        default: return null;
      }
    }

    public T0 GetOutputValue<T0>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T0>(this, index, context);

    public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

    public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);

    /// <summary>
    /// Each closed generic type gets its own static array, so the declared input type is
    /// ICollection&lt;T&gt; for that exact T.
    /// </summary>
    static public MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
    {
      new MetaExecGraphNodeInput("Collection", typeof(ICollection<T>), 0)
    };

    static public MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
    {
      new MetaExecGraphNodeOutput("IsEmpty", typeof(bool), 0)
    };
  }
}
