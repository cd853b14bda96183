/*
 * Answers two yes/no questions about a collection of sensor results from another node: whether it
 * is empty, and whether any result's EntityFound passes HasAllTags for a tag value from a second
 * input. Both inputs are wired through EvaluatorHelper and read through the Collection and Tag
 * accessors whenever an output is requested.
 */
using System.Collections.Generic;
using ProtoBuf;

using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class Eval_Op_Tags : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			new MetaExecGraphNodeInput("SensorResultCollection", typeof(ICollection<SensorResult>), 0),
			new MetaExecGraphNodeInput("TagToCheck", typeof(EntityTags), 1),
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("IsEmpty", typeof(bool), 0),
			new MetaExecGraphNodeOutput("HasTag", typeof(bool), 1),
		};
        
        /// <summary>
        /// Output indices, matching META_OUTPUTS_STATIC.
        /// </summary>
        public const int IsEmpty = 0;
        public const int HasTag = 1;

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        public IExecGraphNodeInput<ICollection<SensorResult>> Collection => (IExecGraphNodeInput<ICollection<SensorResult>>)AllWiredInputs[0];
        public IExecGraphNodeInput<EntityTags> Tag => (IExecGraphNodeInput<EntityTags>)AllWiredInputs[1];

        public Eval_Op_Tags()
        {
            AllWiredInputs = new List<IExecGraphNodeInput> {
				null,
				null
			};
        }

        /// <summary>
        /// Wires slot 0 and then slot 1; either call is skipped without error when its index or
        /// type does not fit.
        /// </summary>
        public Eval_Op_Tags(IExecGraphNode collectionNode, uint collectionIndex, IExecGraphNode tagNode, uint tagIndex) : this()
        {
            SetInput(collectionNode, collectionIndex, 0);
            SetInput(tagNode, tagIndex, 1);
        }

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // The collection is read for every index and then dereferenced by both outputs, so
            // slot 0 must be wired to a node that produces a non-null collection.
            var _collection = Collection.GetValue(context);
			switch (index)
			{
				// For IsEmpty, a Count of 0 gives true and any larger Count gives false.
				case 0:
					if(_collection.Count > 0)
					{
						return false;
					}
					return true;
				case 1:
					// The tag input is read only here, so it needs wiring only for HasTag.
					var _tag = Tag.GetValue(context);
					
					// Stops at the first result whose entity passes HasAllTags(_tag); an empty
					// collection gives false.
					foreach(SensorResult b in _collection)
					{
						if(b.EntityFound.HasAllTags(_tag))
						{
							return true;
						}
					}			
					return false;
			}
			
            // Indices other than 0 and 1 return null.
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
