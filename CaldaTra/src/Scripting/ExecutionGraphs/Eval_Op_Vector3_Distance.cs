/*
 * Computes the distance between two Vector3 values pulled from upstream graph nodes and reports it
 * as a single float output named Result. It follows the same pattern as the other vector node: two
 * input slots start empty, can be wired at construction through SetInput, and are evaluated on
 * demand with the caller's scripting context.
 */
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.ExecutionGraphs
{
    [ProtoBuf.ProtoContract()]
    public class Eval_Op_Vector3_Distance : IExecGraphNode
    {
        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }

        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; }
            = new MetaExecGraphNodeInput[]
            {
                new MetaExecGraphNodeInput("Left", typeof(Vector3), 0),
                new MetaExecGraphNodeInput("Right", typeof(Vector3), 1)
            };

        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;


        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; }
            = new MetaExecGraphNodeOutput[]
            {
                new MetaExecGraphNodeOutput("Result", typeof(float), 0),
            };

        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        public IExecGraphNodeInput<Vector3> Left => (IExecGraphNodeInput<Vector3>)AllWiredInputs[0];
        public IExecGraphNodeInput<Vector3> Right => (IExecGraphNodeInput<Vector3>)AllWiredInputs[1];


        public Eval_Op_Vector3_Distance()
        {
            // Placeholder nulls give the list its two positions; evaluating while a slot is still
            // null fails on that null link.
            this.AllWiredInputs = new List<IExecGraphNodeInput>()
            {
                default, default
            };
        }

        public Eval_Op_Vector3_Distance(IExecGraphNode leftNode, uint leftIndex,
            IExecGraphNode rightNode, uint rightIndex) : this()
        {
            this.SetInput(leftNode, leftIndex, 0);
            this.SetInput(rightNode, rightIndex, 1);
        }

        /// <summary>
        /// The requested index is never checked, so every index returns the same distance, not only
        /// index 0; both inputs are evaluated again on each call, with nothing cached.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            var left = Left.GetValue(context);
            var right = Right.GetValue(context);

            // Example: Left (0,0,0) and Right (0,3,4) give 5, and swapping them gives the same
            // value because a length ignores direction.
            var diffAbs = (right - left).Length();
            return Math.Abs(diffAbs);
        }

        public T GetOutputValue<T>(uint index, RootScriptingContext context)
            => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

        public void ClearInput(uint inputIndex)
            => EvaluatorHelper.ClearInputHelper(this, inputIndex);

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
            => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
