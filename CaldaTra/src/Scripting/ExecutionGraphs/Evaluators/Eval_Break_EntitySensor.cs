using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Engine.Entities.Sensors;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    /// <summary>
    /// A EntitySensor <see cref="IExecGraphNode"/> that returns one of various properties.
    /// </summary>
    [ProtoContract]
    public class Eval_Break_EntitySensor : IExecGraphNode
    {
        // Static

        public const int EntitiesSensed = 0;
        /// <summary>
        /// EntitiesSensed is the only output, at index 0.
        /// </summary>
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
            new MetaExecGraphNodeInput("EntitySensor", typeof(CEntitySensor), 0)
        };

        /// <summary>
        /// The output type matches the input of the SensorResult collection node, so the two can be
        /// wired together.
        /// </summary>
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
            new MetaExecGraphNodeOutput("EntitiesSensed", typeof(ICollection<SensorResult>), 0)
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
        public IExecGraphNodeInput<CEntitySensor> EntitySensor => (IExecGraphNodeInput<CEntitySensor>)AllWiredInputs[0];






        // Constructors

        // NOTE: Proto.NET won't allow for constructors with parameters, so we'll have a default for serialization
        //  * After this, use the parameterized ones and call the base with 0
        public Eval_Break_EntitySensor()
        {
            //Create empty collection
            AllWiredInputs = new List<IExecGraphNodeInput>() { null };
        }

        /// <summary>
        /// Wires the given node's output slot into input 0 of this node.
        /// </summary>
        public Eval_Break_EntitySensor(IExecGraphNode entitySensorNode, uint entitySensorIndex)
            : this()
        {
            //Set with connection
            SetInput(entitySensorNode, entitySensorIndex, 0);
        }






        // IExecGraphNode

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            //Get input CEntitySensor
            CEntitySensor entitySensor = EntitySensor.GetValue(context);

            // Index 0 is the sensed collection; any other index returns null.
            switch (index)
            {
                //EntitiesSensed
                case 0:
                    return entitySensor.EntitiesSensed;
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
