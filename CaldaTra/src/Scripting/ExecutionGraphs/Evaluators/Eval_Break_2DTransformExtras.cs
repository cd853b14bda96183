using System.Collections.Generic;
using ProtoBuf;
using Microsoft.Xna.Framework;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Engine.Entities;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    /// <summary>
    /// A 2DTransformExtras <see cref="IExecGraphNode"/> that returns one of various properties.
    /// </summary>
    [ProtoContract]
    public class Eval_Break_2DTransformExtras : IExecGraphNode
    {
        // Static

        public const int InitialFacingDirection = 0;
        /// <summary>
        /// These constants match the output indices in META_OUTPUTS_STATIC and must change with
        /// them.
        /// </summary>
        public const int FacingDirection = 1;
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
            new MetaExecGraphNodeInput("2DTransformExtras", typeof(C2DTransformExtras), 0)
        };

        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
            new MetaExecGraphNodeOutput("InitialFacingDirection", typeof(Vector2), 0),
            new MetaExecGraphNodeOutput("FacingDirection", typeof(Vector2), 1)
        };


        // Fields and Properties

        [ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// Holds one entry per input slot; null means unwired. The list is never resized, only its
        /// entries are set.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }



        // Member-Access

        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Throws on cast if slot 0 holds an input of another type, and returns null when unwired.
        /// </summary>
        public IExecGraphNodeInput<C2DTransformExtras> TransformExtras => (IExecGraphNodeInput<C2DTransformExtras>)AllWiredInputs[0];






        // Constructors

        // NOTE: Proto.NET won't allow for constructors with parameters, so we'll have a default for serialization
        //  * After this, use the parameterized ones and call the base with 0
        public Eval_Break_2DTransformExtras()
        {
            //Create empty collection
            AllWiredInputs = new List<IExecGraphNodeInput>() { null };
        }

        /// <summary>
        /// Wires the given node's output slot into input 0 of this node.
        /// </summary>
        public Eval_Break_2DTransformExtras(IExecGraphNode transformExtrasNode, uint transformExtrasIndex)
            : this()
        {
            //Set with connection
            SetInput(transformExtrasNode, transformExtrasIndex, 0);
        }






        // IExecGraphNode

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            //Get input C2DTransformExtras
            C2DTransformExtras extras = TransformExtras.GetValue(context);
            
            // Each case must agree with the output index in META_OUTPUTS_STATIC; any other index
            // returns null.
            switch (index)
            {
                //C2DTransformExtras
                case 0:
                    return extras.InitialFacingDirection;
                case 1:
                    return extras.FacingDirection;
            }

            //No output
            return null;
        }

        //NOTE: You should only use this method if you only use ONE output value from this node type.
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);




        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
