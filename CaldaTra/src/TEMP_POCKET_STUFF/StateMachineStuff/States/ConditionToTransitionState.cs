/*
 * A transition from one state id to another, taken when its boolean evaluator returns true. The
 * three ids are protobuf members with tags 1 to 3. The evaluator is not a protobuf member; it goes
 * through the atom hooks instead, which report it as the single child and read it back from the
 * node after this one.
 */
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;
using ProtoBuf;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    [ProtoContract]
    public class ConditionToTransitionState : ISerializableAtom
    {
        public const uint UnassignedTransitionId = 0;
        public const uint FirstTransitionId = 1;

        public IEvaluator<bool> ConditionToCheck { get; set; }

        [ProtoMember(1)]
        public uint TransitionId { get; set; }
        [ProtoMember(2)]
        public uint FromState { get; set; }
        [ProtoMember(3)]
        public uint ToState { get; set; }

        // default for serialization
        public ConditionToTransitionState()
        {
        }

        public ConditionToTransitionState(IEvaluator<bool> conditionThatNeedsToBeMet, uint transitionId, uint fromState, uint toState)
        {
            ConditionToCheck = conditionThatNeedsToBeMet;
            TransitionId = transitionId;
            FromState = fromState;
            ToState = toState;
        }

        public bool CheckCondition(RootScriptingContext context)
        {
            // A null ConditionToCheck throws NullReferenceException here.
            if (ConditionToCheck.Evaluate(context))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The copy shares the same evaluator instance and keeps the same TransitionId.
        /// </summary>
        public ConditionToTransitionState Copy()
        {
            // the condition to check is safe to pass since evaluators are read-only
            return new(ConditionToCheck, TransitionId, FromState, ToState);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(ConditionToCheck);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;
            // The evaluator is expected in the position right after this transition's own,
            // matching the order in which RetrieveSerializableAtoms adds it.
            ConditionToCheck = (IEvaluator<bool>)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }
}
