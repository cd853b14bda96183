/*
 * Pairs an evaluator with the evaluator type it is expected to have and a display name for
 * editing. Only DisplayName goes through protobuf; Evaluator and EvaluatorType are written and
 * restored through the ISerializableAtom methods.
 */
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.Evaluators;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    //Wrapper for an expected type of evaluator
    [ProtoContract]
    public class EditableEvaluatorWrapper : ISerializableAtom
    {
        [ProtoMember(1)] public string DisplayName { get; set; }

        public IEvaluator Evaluator { get; set; }
        public Type EvaluatorType { get; set; }


        public EditableEvaluatorWrapper()
        {

        }

        public EditableEvaluatorWrapper(string displayName, Type evaluatorType, IEvaluator initialEvaluator)
        {
            this.DisplayName = displayName;
            this.EvaluatorType = evaluatorType;
            this.Evaluator = initialEvaluator;
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The order here, evaluator then type, is the order ReconstructFromAtoms reads them
            // back, at offsets 0 and 1.
            traceResult.Add(this.Evaluator);
            traceResult.Add(this.EvaluatorType);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Must equal the number of atoms added in RetrieveSerializableAtoms; currentIndex is
            // left unchanged.
            totalChildren = 2;

            var values = thisNode.ValuesAtOffsets(2);

            this.Evaluator = (IEvaluator)values[0];
            this.EvaluatorType = (Type)values[1];
        }
    }


}
