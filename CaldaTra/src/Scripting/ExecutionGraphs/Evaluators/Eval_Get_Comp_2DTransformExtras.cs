/*
 * Defines a graph node that takes an entity from its one wired input and outputs that entity's
 * C2DTransformExtras component reference. The two-argument constructor wires input slot 0 through
 * SetInput, and SetInput, ClearInput and GetOutputValue all hand this node to EvaluatorHelper.
 * GetOutputValueBase reads the entity from the input again on every call, so the node keeps no
 * cached result between evaluations.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using ProtoBuf;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{

    [ProtoBuf.ProtoContract]
    public class Eval_Get_Comp_2DTransformExtras : IExecGraphNode
    {

        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// Starts with one null placeholder so that slot 0 exists before anything is wired. The
        /// Entity accessor indexes [0], which would throw on an empty list.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; } = new List<IExecGraphNodeInput>() { null!};
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
        {
            new MetaExecGraphNodeInput("EntityBase", typeof(EntityBase), 0),
        };
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
        {
            new MetaExecGraphNodeOutput("TransformExtras", typeof(C2DTransformExtras), 0),
        };

        public const int TransformExtras = 0;

        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Yields null while slot 0 is still the placeholder, so evaluating before SetInput throws
        /// when GetValue is called on it.
        /// </summary>
        public IExecGraphNodeInput<EntityBase> Entity => (IExecGraphNodeInput<EntityBase>)AllWiredInputs[0];

        public Eval_Get_Comp_2DTransformExtras()
        {
        }

        /// <summary>
        /// Routes the given node's output entityIndex into input slot 0, the only slot this node
        /// has.
        /// </summary>
        public Eval_Get_Comp_2DTransformExtras(IExecGraphNode entityNode, uint entityIndex) : this()
        {
            SetInput(entityNode, entityIndex, 0); // set Entity input as data from the node output
        }
        public object? GetOutputValueBase(uint index, RootScriptingContext context)
        {
            var entity = Entity.GetValue(context);

            // Only index 0 produces a value and every other index returns null, but the entity
            // input has already been evaluated by this point.
            if (index == TransformExtras) return entity.GetComponent<C2DTransformExtras>().Ref;
            return null;
        }
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);
        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
