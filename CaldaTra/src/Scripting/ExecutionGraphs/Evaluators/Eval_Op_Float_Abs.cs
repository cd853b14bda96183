/*
 * Defines a one-input node that returns the absolute value of a float taken from slot 0. It is
 * wired through SetInput and read through EvaluatorHelper, and the input is evaluated again on
 * each call.
 */
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{

    [ProtoBuf.ProtoContract]
    public class Eval_Op_Float_Abs : IExecGraphNode
    {

        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// One null placeholder so that slot 0 exists for the Input accessor before wiring.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; } = new List<IExecGraphNodeInput>() { null!};
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
        {
            new MetaExecGraphNodeInput("Input", typeof(float), 0),
        };
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
        {
            new MetaExecGraphNodeOutput("Result", typeof(float), 0),
        };

        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Null until wired, so GetValue throws on an unwired node.
        /// </summary>
        public IExecGraphNodeInput<float> Input => (IExecGraphNodeInput<float>)AllWiredInputs[0];

        public Eval_Op_Float_Abs()
        {
        }

        public Eval_Op_Float_Abs(IExecGraphNode inputNode, uint inputIndex) : this()
        {
            SetInput(inputNode, inputIndex, 0); // set Input input as data from the node output
        }
        public object? GetOutputValueBase(uint index, RootScriptingContext context)
        {
            var input = Input.GetValue(context);

            // The index is never consulted, so every index returns this value. For example, -3.5f
            // becomes 3.5f, and NaN stays NaN.
            return System.Math.Abs(input);
        }
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);
        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
