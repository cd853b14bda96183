/*
 * Script evaluator that narrows a sensor's result collection by entity tags. It evaluates three
 * child evaluators (the collection, a whitelist and a blacklist), keeps each result whose found
 * entity passes both tag checks, and returns the survivors as a new set. The indexer,
 * RetrieveSerializableAtoms and ReconstructFromAtoms all use the same child order 0, 1, 2, which
 * serialization and rebuilding depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;

using ProtoBuf;

namespace CaldaTra.Scripting.Evaluators.CollectionEvaluators
{
    /// <summary>
    /// This script component performs an Entity tag filter operation on a collection of results from an Entity sensor.
    /// </summary>
    [ProtoContract]
    public class Eval_SensorResults_FilterEntityTags : IEvaluator<ICollection<SensorResult>>
        , ISerializableAtom
    {
        public Type META_OutputType => typeof(ICollection<SensorResult>);
        /// <summary>
        /// Only the collection input is listed here, although the indexer also exposes the two tag
        /// evaluators at slots 1 and 2.
        /// </summary>
        public Type[] META_InputTypes => new Type[]
        {
            typeof(ICollection<SensorResult>)
        };
        public IEvaluator this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return Collection;
                    case 1:
                        return WhitelistTags;
                    case 2:
                        return BlacklistTags;
                    default:
                        throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        // Each slot casts the value to its evaluator type, so assigning a wrongly
                        // typed evaluator throws InvalidCastException here.
                        Collection = (IEvaluator<ICollection<SensorResult>>)value;
                        break;
                    case 1:
                        WhitelistTags = (IEvaluator<EntityTags>)value;
                        break;
                    case 2:
                        BlacklistTags = (IEvaluator<EntityTags>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }

        [ProtoMember(1)]
        public IEvaluator<ICollection<SensorResult>> Collection { get; set; }

        [ProtoMember(2)]
        public IEvaluator<EntityTags> WhitelistTags { get; set; }

        [ProtoMember(3)]
        public IEvaluator<EntityTags> BlacklistTags { get; set; }

        public Eval_SensorResults_FilterEntityTags()
        {
        }
        public Eval_SensorResults_FilterEntityTags(
            IEvaluator<ICollection<SensorResult>> collection
            , IEvaluator<EntityTags> whitelistTags
            , IEvaluator<EntityTags> blacklistTags
            )
        {
            Collection = collection;
            WhitelistTags = whitelistTags;
            BlacklistTags = blacklistTags;
        }

        public ICollection<SensorResult> Evaluate(RootScriptingContext context)
        {
            var collectionValue = Collection.Evaluate(context);

            // A null or empty collection is returned unchanged, and the tag evaluators are not
            // evaluated at all in that case.
            if (collectionValue == null || collectionValue.Count == 0)
            {
                // Collection Empty, no filtering to do.
                return collectionValue;
            }

            // Collection is filled, filter
            HashSet<SensorResult> resultSet = new HashSet<SensorResult>();

            // Get ref vars
            EntityTags whitelistTags = WhitelistTags.Evaluate(context);
            EntityTags blacklistTags = BlacklistTags.Evaluate(context);

            foreach (var item in collectionValue)
            {
                bool accept = true;
                // A zero whitelist disables this stage so every result passes; otherwise a result
                // is kept only when HasAnyTags reports a hit against the whitelist.
                if (whitelistTags > 0)
                {
                    bool anyWhitelistHit = item.EntityFound.HasAnyTags(whitelistTags);
                    accept = anyWhitelistHit;
                }
                // The blacklist is checked only for results still accepted, and rejects a result
                // when HasAnyTags reports a hit; with both tag values at 0 every result is kept.
                if (accept && blacklistTags > 0)
                {
                    bool anyBlacklistHit = item.EntityFound.HasAnyTags(blacklistTags);
                    accept = !anyBlacklistHit;
                }
                if (accept)
                {
                    // Add into
                    resultSet.Add(item);
                }
            }
            // The result is a new collection, not the input; duplicates collapse under
            // SensorResult's equality and the original order is not preserved.
            return resultSet;
        }
        /// <summary>
        /// Returns a blank instance with null children, to be filled through the indexer or
        /// ReconstructFromAtoms.
        /// </summary>
        public IEvaluator<ICollection<SensorResult>> MakeInstanceOf()
        {
            return new Eval_SensorResults_FilterEntityTags();
        }
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Reports three children and reads three values via ValuesAtOffsets, casting them in
            // the order RetrieveSerializableAtoms adds them.
            totalChildren = 3;
            // ICollection<SensorResult> collection, EntityTags whitelistTags, EntityTags blacklistTags
            var objs = thisNode.ValuesAtOffsets<object>(totalChildren);

            Collection = (IEvaluator<ICollection<SensorResult>>)objs[0];
            WhitelistTags = (IEvaluator<EntityTags>)objs[1];
            BlacklistTags = (IEvaluator<EntityTags>)objs[2];
        }
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // This order must match ReconstructFromAtoms and the indexer slots; reordering would
            // cast children into the wrong properties.
            traceResult.Add(Collection);
            traceResult.Add(WhitelistTags);
            traceResult.Add(BlacklistTags);
        }
    }
}
