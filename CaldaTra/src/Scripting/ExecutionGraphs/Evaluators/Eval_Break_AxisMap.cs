using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Engine.Input;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    /// <summary>
    /// A JoyStick Key <see cref="IExecGraphNode"/> that returns one of various properties.
    /// </summary>
    [ProtoContract]
    public class Eval_Break_AxisMap : IExecGraphNode
    {
        // Static

        public const int AxisValue = 0;
        /// <summary>
        /// These constants match the output indices in META_OUTPUTS_STATIC and must change with
        /// them.
        /// </summary>
        public const int AxisValueRaw = 1;
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
            new MetaExecGraphNodeInput("JoyStickAxis", typeof(AxisMap), 0)
        };

        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
            new MetaExecGraphNodeOutput("AxisValue", typeof(float), 0),
            new MetaExecGraphNodeOutput("AxisValueRaw", typeof(float), 1),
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
        public IExecGraphNodeInput<AxisMap> InputAxis => (IExecGraphNodeInput<AxisMap>)AllWiredInputs[0];






        // Constructors

        // NOTE: Proto.NET won't allow for constructors with parameters, so we'll have a default for serialization
        //  * After this, use the parameterized ones and call the base with 0
        public Eval_Break_AxisMap()
        {
            //Create empty collection
            AllWiredInputs = new List<IExecGraphNodeInput>() { null };
        }

        /// <summary>
        /// Wires the given node's output slot into input 0 of this node.
        /// </summary>
        public Eval_Break_AxisMap(IExecGraphNode systemProviderNode, uint systemProviderIndex)
            : this()
        {
            //Set with connection
            SetInput(systemProviderNode, systemProviderIndex, 0);
        }






        // IExecGraphNode

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            //Get the JoyStickAxis
            AxisMap axisMap = InputAxis.GetValue(context);

            //Get values
            switch (index)
            {
                //InputSystem
                case 0:
                    // Index 0 and 1 match AxisValue and AxisValueRaw; any other index returns
                    // null.
                    return axisMap.GetAxisValue();
                case 1:
                    return axisMap.GetAxisValueRaw();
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
