/*
 * Computes the straight-line distance between two Vector3 values taken from other graph nodes and
 * exposes it as output 0. Each of the two input slots links to another node's output; the
 * constructors create both slots empty, and the four-argument form wires them through SetInput.
 * Evaluation is pull-based: asking for an output first evaluates both upstream links with the same
 * scripting context, then picks the result by output index.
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
    public class Eval_Op_Vector3 : IExecGraphNode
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
                new MetaExecGraphNodeOutput("Distance", typeof(float), 0),
            };
        public const int Distance = 0;

        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        public IExecGraphNodeInput<Vector3> Left => (IExecGraphNodeInput<Vector3>)AllWiredInputs[0];
        public IExecGraphNodeInput<Vector3> Right => (IExecGraphNodeInput<Vector3>)AllWiredInputs[1];


        public Eval_Op_Vector3()
        {
            // Two placeholder entries give the list the two positions that Left and Right read; a
            // slot left unwired stays null, and evaluating the node then fails on that null link.
            this.AllWiredInputs = new List<IExecGraphNodeInput>()
            {
                default, default
            };
        }

        public Eval_Op_Vector3(IExecGraphNode leftNode, uint leftIndex,
            IExecGraphNode rightNode, uint rightIndex) : this()
        {
            this.SetInput(leftNode, leftIndex, 0);
            this.SetInput(rightNode, rightIndex, 1);
        }

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            var left = Left.GetValue(context);
            var right = Right.GetValue(context);

            switch (index)
            {
                case Distance:
                    // Example: Left (1,2,3) and Right (4,6,3) give a difference of (3,4,0), whose
                    // length is 5.
                    var diffAbs = (right - left).Length();
                    return Math.Abs(diffAbs);
            }
            
            // Any index other than Distance yields null, but only after both inputs have already
            // been evaluated.
            return null;
        }

        public T GetOutputValue<T>(uint index, RootScriptingContext context)
            => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);

        public void ClearInput(uint inputIndex)
            => EvaluatorHelper.ClearInputHelper(this, inputIndex);

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
            => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
