/*
 * Picks the sensor result with the smallest Distance from a collection produced by another node's
 * output. The collection arrives through input slot 0, which SetInput wires via EvaluatorHelper,
 * and it is read through the Collection accessor on every GetOutputValueBase call.
 */
using System.Collections.Generic;
using ProtoBuf;

using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Op_SensorResult_TagClosest : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			new MetaExecGraphNodeInput("SensorResultCollection", typeof(ICollection<SensorResult>), 0),
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("ClosestTag", typeof(SensorResult), 0),
		};
        
        public const int ClosestTag = 0;

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Casts whatever is in slot 0, which is null until SetInput wires the slot and again after
        /// ClearInput.
        /// </summary>
        public IExecGraphNodeInput<ICollection<SensorResult>> Collection => (IExecGraphNodeInput<ICollection<SensorResult>>)AllWiredInputs[0];

        public Eval_Op_SensorResult_TagClosest()
        {
            // One null slot per declared input, so that slot 0 exists for SetInputHelper to fill.
            AllWiredInputs = new List<IExecGraphNodeInput> {
				null
			};
        }

        /// <summary>
        /// Wires the collection input; if the source output's type cannot be assigned to
        /// ICollection&lt;SensorResult&gt;, the slot stays null.
        /// </summary>
        public Eval_Op_SensorResult_TagClosest(IExecGraphNode collectionNode, uint collectionIndex) : this()
        {
            SetInput(collectionNode, collectionIndex, 0);
        }

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
			// The input is read before the index is checked, so slot 0 must be wired even when the
			// index is unknown.
			var _collection = Collection.GetValue(context);
			
			if(index == 0)
			{
				// A null or empty collection yields default(SensorResult).
				if (_collection == null || _collection.Count == 0) return default(SensorResult);
                
                float smallest = float.MaxValue;
                SensorResult result = default(SensorResult);

                // The strict less-than keeps the first of equal distances, so distances 5, 2, 2
                // return the first 2. A Distance that is NaN, or that is not below float.MaxValue,
                // is never picked, so such a collection can also yield default(SensorResult).
                foreach (SensorResult r in _collection)
                {
                    if (r.Distance < smallest)
                    {
                        result = r;
                        smallest = r.Distance;
                    }
                }

                return result;
			}
			
            // Any index but 0 returns null.
            return null;
        }

        public T GetOutputValue<T>(uint index, RootScriptingContext context)
        {
            return EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        }

        public void ClearInput(uint inputIndex)
        {
            EvaluatorHelper.ClearInputHelper(this, inputIndex);
        }

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
        {
            EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
        }
    }
}
