using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Engine.Entities.Sensors;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    /// <summary>
    /// A Collection of SensorResult <see cref="IExecGraphNode"/> that returns one of various properties.
    /// </summary>
    [ProtoContract]
    public class Eval_Break_Collections_SensorResult : IExecGraphNode
    {
        // Static

        public const int Closest = 0;
        /// <summary>
        /// Closest is the only output, at index 0, matching META_OUTPUTS_STATIC.
        /// </summary>
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = new MetaExecGraphNodeInput[] {
            new MetaExecGraphNodeInput("SensorResult", typeof(ICollection<SensorResult>), 0)
        };

        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = new MetaExecGraphNodeOutput[] {
            new MetaExecGraphNodeOutput("Closest", typeof(SensorResult), 0)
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
        public IExecGraphNodeInput<ICollection<SensorResult>> Results => (IExecGraphNodeInput<ICollection<SensorResult>>)AllWiredInputs[0];






        // Constructors

        // NOTE: Proto.NET won't allow for constructors with parameters, so we'll have a default for serialization
        //  * After this, use the parameterized ones and call the base with 0
        public Eval_Break_Collections_SensorResult()
        {
            //Create empty collection
            AllWiredInputs = new List<IExecGraphNodeInput>() { null };
        }

        /// <summary>
        /// Wires the given node's output slot into input 0 of this node.
        /// </summary>
        public Eval_Break_Collections_SensorResult(IExecGraphNode resultNode, uint resultIndex)
            : this()
        {
            //Set with connection
            SetInput(resultNode, resultIndex, 0);
        }






        // IExecGraphNode

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            //Get the SensorResult collection
            ICollection<SensorResult> results = Results.GetValue(context);

            // Index 0 is Closest; any other index returns null.
            switch (index)
            {
                //Closest
                case 0:
                    // A null or empty collection yields the default SensorResult instead of null.
                    if (results == null || results.Count == 0) return default(SensorResult);

                    // Starts at float.MaxValue so the first result with a finite distance always
                    // wins.
                    float closest = float.MaxValue;
                    SensorResult ret = default;
                    foreach (var result in results)
                    {
                        // Strict less-than keeps the earliest of equal distances; for distances 3,
                        // 1 and 1, the first 1 is returned.
                        if (result.Distance < closest)
                        {
                            ret = result;
                            closest = result.Distance;
                        }
                    }

                    // If no distance is below float.MaxValue, this is still the default value.
                    return ret;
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
