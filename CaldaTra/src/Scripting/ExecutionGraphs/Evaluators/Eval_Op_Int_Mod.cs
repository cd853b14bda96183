/*
 * Graph node that pulls two int operands from the nodes wired into its Left and Right slots and
 * returns the remainder of Left divided by Right as its Result output. Both operands are fetched
 * on every call under the given RootScriptingContext. Wiring and typed output go through
 * EvaluatorHelper.
 */
using CaldaTra.Scripting.ScriptingContexts;
using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
  [ProtoContract]
  public class Eval_Op_Int_Mod : IExecGraphNode
  {
    [ProtoMember(1)]
    public uint NodeId { get; set; }
    public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

    public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
    public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

    public IExecGraphNodeInput<int> Left => (IExecGraphNodeInput<int>)AllWiredInputs[0];
    public IExecGraphNodeInput<int> Right => (IExecGraphNodeInput<int>)AllWiredInputs[1];

    public Eval_Op_Int_Mod()
    {
      // One null slot per declared input, so slots 0 and 1 exist before SetInput fills them.
      AllWiredInputs = new List<IExecGraphNodeInput>() { null, null };
    }

    public Eval_Op_Int_Mod(IExecGraphNode leftNode, uint leftIndex, IExecGraphNode rightNode, uint rightIndex) : this()
    {
      SetInput(leftNode, leftIndex, 0);
      SetInput(rightNode, rightIndex, 1);
    }

    public object GetOutputValueBase(uint index, RootScriptingContext context)
    {
      // Left is pulled before Right; the index argument is never read, so any index returns the
      // remainder.
      int a = Left.GetValue(context);
      int b = Right.GetValue(context);

      // The sign follows Left: 7 % 3 gives 1, -7 % 3 gives -1, and 7 % -3 gives 1. A Right of 0
      // throws DivideByZeroException.
      return a % b;
    }

    public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

    public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

    public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);

    static public MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
    {
      new MetaExecGraphNodeInput("Left", typeof(int), 0)
      , new MetaExecGraphNodeInput("Right", typeof(int), 1)
    };

    static public MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
    {
      new MetaExecGraphNodeOutput("Result", typeof(int), 0)
    };
  }
}
