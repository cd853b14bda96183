/*
 * Filters a collection of sensor results by an optional whitelist and an optional blacklist of
 * entity tags, each supplied by its own wired input. GetOutputValueBase reads all three inputs
 * first. It then keeps each result whose EntityFound passes HasAnyTags for the whitelist and fails
 * it for the blacklist; a list equal to EntityTags.None imposes no condition. The kept results
 * come back in a new HashSet, which fits the declared ICollection<SensorResult> output type.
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
    public class Eval_Op_TagsFilter : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			new MetaExecGraphNodeInput("SensorResultCollection", typeof(ICollection<SensorResult>), 0),
			new MetaExecGraphNodeInput("WhiteListTags", typeof(EntityTags), 1),
			new MetaExecGraphNodeInput("BlackListTags", typeof(EntityTags), 2),
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("FilterTags", typeof(ICollection<SensorResult>), 0),
		};
        
        public const int FilterTags = 0;

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// The three accessors cast slots 0, 1 and 2, and each is null while its slot is unwired.
        /// </summary>
        public IExecGraphNodeInput<ICollection<SensorResult>> Collection => (IExecGraphNodeInput<ICollection<SensorResult>>)AllWiredInputs[0];
        public IExecGraphNodeInput<EntityTags> WhiteListTags => (IExecGraphNodeInput<EntityTags>)AllWiredInputs[1];
        public IExecGraphNodeInput<EntityTags> BlackListTags => (IExecGraphNodeInput<EntityTags>)AllWiredInputs[2];

        public Eval_Op_TagsFilter()
        {
            // Three null slots, one per declared input in META order: collection, whitelist,
            // blacklist.
            AllWiredInputs = new List<IExecGraphNodeInput> {
				null,
				null,
				null
			};
        }

        /// <summary>
        /// Wires the three slots in order, and a mismatched type or index leaves that slot unwired
        /// without any error.
        /// </summary>
        public Eval_Op_TagsFilter(IExecGraphNode collectionNode, uint collectionIndex, IExecGraphNode whiteTagNode, uint whiteTagIndex, IExecGraphNode blackTagNode, uint blackTagIndex) : this()
        {
            SetInput(collectionNode, collectionIndex, 0);
            SetInput(whiteTagNode, whiteTagIndex, 1);
            SetInput(blackTagNode, blackTagIndex, 2);
        }

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // All three inputs are read before the index check, so every slot must be wired even
            // though only the collection decides the early return.
            var _collection = Collection.GetValue(context);
			var _whiteTags = WhiteListTags.GetValue(context);
			var _blackTags = BlackListTags.GetValue(context);
			
			if(index == 0)
			{
				// A null or empty input is handed back as the same reference rather than as a new
				// set, so callers can receive null here.
				if (_collection == null || _collection.Count == 0) return _collection;
                
                // Results are gathered in a HashSet, so results that compare equal end up as a
                // single entry.
                HashSet<SensorResult> returnSet = new HashSet<SensorResult>();
                
                foreach (SensorResult result in _collection)
                {
                    bool shouldAdd = true;
                       
                    // A whitelist of None is skipped, which leaves every result eligible at this
                    // point.
                    if(_whiteTags != EntityTags.None)
                    {
                        bool hasWhiteTag = result.EntityFound.HasAnyTags(_whiteTags);
                        shouldAdd= hasWhiteTag;
                    }
                        
                    // The blacklist is checked only for results that are still eligible. A result
                    // that matches both lists is dropped, and with both lists None every result is
                    // kept.
                    if(shouldAdd && _blackTags != EntityTags.None)
                    {
                        bool hasBlackTag = result.EntityFound.HasAnyTags(_blackTags);
                        shouldAdd = !hasBlackTag;
                    }
                        
                    if (shouldAdd)
                    {
                        returnSet.Add(result);
                    }
                }
                
                return returnSet;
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
