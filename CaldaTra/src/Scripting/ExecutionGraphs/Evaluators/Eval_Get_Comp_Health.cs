/*
 * Defines a graph node that turns an entity from input slot 0 into a reference to that entity's
 * CHealth component. The output is published under the name "HealthComponent", and the constant of
 * the same name is its index. Input wiring and typed reads delegate to EvaluatorHelper with this
 * node. GetOutputValueBase does the actual lookup, fetching the entity anew on each call.
 */
using CaldaTra.Engine.Entities;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.TEMP_POCKET_STUFF;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{

    [ProtoBuf.ProtoContract]
    public class Eval_Get_Comp_Health : IExecGraphNode
    {

        [ProtoBuf.ProtoMember(1)]
        public uint NodeId { get; set; }

        /// <summary>
        /// Keeps one null slot so that index 0 exists before SetInput replaces it. Without it, the
        /// Entity accessor throws on the empty list.
        /// </summary>
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; } = new List<IExecGraphNodeInput>() { null!};
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[]
        {
            new MetaExecGraphNodeInput("EntityBase", typeof(EntityBase), 0),
        };
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[]
        {
            new MetaExecGraphNodeOutput("HealthComponent", typeof(CHealth), 0),
        };

        /// <summary>
        /// Must match the position of "HealthComponent" in META_OUTPUTS_STATIC.
        /// </summary>
        public const int HealthComponent = 0;

        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Gives null while unwired, so evaluation requires slot 0 to be set first.
        /// </summary>
        public IExecGraphNodeInput<EntityBase> Entity => (IExecGraphNodeInput<EntityBase>)AllWiredInputs[0];

        public Eval_Get_Comp_Health()
        {
        }

        public Eval_Get_Comp_Health(IExecGraphNode entityNode, uint entityIndex) : this()
        {
            SetInput(entityNode, entityIndex, 0); // set Entity input as data from the node output
        }
        public object? GetOutputValueBase(uint index, RootScriptingContext context)
        {
            var entity = Entity.GetValue(context);

            // Only index 0 returns a value and any other index yields null. The entity is
            // evaluated before this check either way.
            if (index == HealthComponent) return entity.GetComponent<CHealth>().Ref;
            return null;
        }
        public T GetOutputValue<T>(uint index, RootScriptingContext context) => EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        public void ClearInput(uint inputIndex) => EvaluatorHelper.ClearInputHelper(this, inputIndex);
        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex) => EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
    }
}
