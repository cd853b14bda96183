/*
 * Holds a fixed value of type U and serves it as the node's only output, with no inputs. Each
 * closed type, such as Eval_Constant<float>, gets its own static META arrays, so the declared
 * output type is U. ConstantValue carries no ProtoMember attribute; it is passed as a single atom
 * through RetrieveSerializableAtoms and ReconstructFromAtoms instead.
 */
using System.Collections.Generic;
using ProtoBuf;

using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;

using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Constant<U> : IExecGraphNode, ISerializableAtom
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("Constant", typeof(U), 0),
		};
        

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        public U ConstantValue { get; set; }

        public Eval_Constant()
        {
            AllWiredInputs = new List<IExecGraphNodeInput> {
				
			};
        }
		
        /// <summary>
        /// Chains to the parameterless constructor so that AllWiredInputs exists before the value
        /// is set.
        /// </summary>
        public Eval_Constant(U constantValue) : this()
        {
            ConstantValue = constantValue;
        }
		

        /// <summary>
        /// Returns ConstantValue boxed for index 0 and null for any other index.
        /// </summary>
        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            switch (index)
			{
				case 0:
					return ConstantValue;
			}
			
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
        
        //= ISerializableAtom
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(ConstantValue);
        }

        /// <summary>
        /// Reports one child and reads it at offset currentIndex + 1 from thisNode. A non-null atom
        /// that is not a U throws InvalidCastException, and a null atom throws when U is a value
        /// type.
        /// </summary>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;
            
            ConstantValue = (U)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }
}
