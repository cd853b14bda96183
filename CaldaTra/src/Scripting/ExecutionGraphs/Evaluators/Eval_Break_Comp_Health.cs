using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    /// <summary>
    /// A Health <see cref="IExecGraphNode"/> that returns one of various properties.
    /// </summary>
    [ProtoContract]
    public class Eval_Break_Comp_Health : IExecGraphNode
    {
        // Static

        public const int CurrentHealth = 0;
        /// <summary>
        /// These constants match the output indices in META_OUTPUTS_STATIC and must change with
        /// them.
        /// </summary>
        public const int IsDead = 1;
        public const int PercentOfStartingHealth = 2;
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
            new MetaExecGraphNodeInput("Health", typeof(CHealth), 0)
        };

        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
            new MetaExecGraphNodeOutput("CurrentHealth", typeof(int), 0),
            new MetaExecGraphNodeOutput("IsDead", typeof(bool), 1),
            new MetaExecGraphNodeOutput("PercentOfStartingHealth", typeof(float), 2)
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
        public IExecGraphNodeInput<CHealth> Health => (IExecGraphNodeInput<CHealth>)AllWiredInputs[0];






        // Constructors

        // NOTE: Proto.NET won't allow for constructors with parameters, so we'll have a default for serialization
        //  * After this, use the parameterized ones and call the base with 0
        public Eval_Break_Comp_Health()
        {
            //Create empty collection
            AllWiredInputs = new List<IExecGraphNodeInput>() { null };
        }

        /// <summary>
        /// Wires the given node's output slot into input 0 of this node.
        /// </summary>
        public Eval_Break_Comp_Health(IExecGraphNode healthNode, uint healthIndex)
            : this()
        {
            //Set with connection
            SetInput(healthNode, healthIndex, 0);
        }






        // IExecGraphNode

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            //Get input CHealth
            CHealth health = Health.GetValue(context);

            //Get values
            switch (index)
            {
                //Health
                case 0:
                    // Indices 0 to 2 match CurrentHealth, IsDead and PercentOfStartingHealth; any
                    // other index returns null.
                    return health.CurrentHealth;
                case 1:
                    return health.IsDead;
                case 2:
                    return health.PercentOfStartingHealth;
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
