/*
 * Stores state and transition names and types as four protobuf-serialized maps from uint id to
 * string. DeepCopy goes through the four-argument constructor, which copies each map, and
 * MergeState lays another instance's entries over these.
 */
using ProtoBuf;
using System.Collections.Generic;

namespace CaldaTra.Engine.EditorTools
{
    [ProtoContract]
    public class StateEditorToolData : BaseEditorToolData
    {
        [ProtoMember(1)]
        public Dictionary<uint, string> StateFriendlyName { get; set; }
        [ProtoMember(2)]
        public Dictionary<uint, string> StateType { get; set; }
        [ProtoMember(3)]
        public Dictionary<uint, string> TransitionFriendlyName { get; set; }
        [ProtoMember(4)]
        public Dictionary<uint, string> TransitionType { get; set; }
        

        /// <summary>
        /// The constructor below copies each dictionary, so edits to the copy do not reach this
        /// instance; a null dictionary throws ArgumentNullException there.
        /// </summary>
        public override BaseEditorToolData DeepCopy()
        {
            return new StateEditorToolData( StateFriendlyName, StateType, TransitionFriendlyName, TransitionType );
        }

        public StateEditorToolData() : base()
        {
            StateFriendlyName = new Dictionary<uint, string>();
            StateType = new Dictionary<uint, string>();
            TransitionFriendlyName = new Dictionary<uint, string>();
            TransitionType = new Dictionary<uint, string>();
        }

        /// <summary>
        /// Copies each argument into a new dictionary, in this order: state names, state types,
        /// transition names, transition types.
        /// </summary>
        public StateEditorToolData(Dictionary<uint, string> one, Dictionary<uint, string> two, Dictionary<uint, string> three, Dictionary<uint, string> four) : base()
        {
            StateFriendlyName = new Dictionary<uint, string>(one);
            StateType = new Dictionary<uint, string>(two);
            TransitionFriendlyName = new Dictionary<uint, string>(three);
            TransitionType = new Dictionary<uint, string>(four);
        }

        /// <summary>
        /// Incoming values overwrite entries with the same id, and other entries are kept; merging
        /// {1: Idle} into {1: Start, 2: Run} gives {1: Idle, 2: Run}.
        /// </summary>
        public override void MergeState(BaseEditorToolData toMergeIn)
        {
            StateEditorToolData stateEditorToMerge = (StateEditorToolData)toMergeIn;
            foreach ( var kvp in stateEditorToMerge.StateFriendlyName )
            {
                StateFriendlyName[kvp.Key] = kvp.Value;
            }
            foreach ( var kvp in stateEditorToMerge.StateType )
            {
                StateType[kvp.Key] = kvp.Value;
            }
            foreach ( var kvp in stateEditorToMerge.TransitionFriendlyName )
            {
                TransitionFriendlyName[kvp.Key] = kvp.Value;
            }
            foreach ( var kvp in stateEditorToMerge.TransitionType )
            {
                TransitionType[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Leaves all four maps unchanged.
        /// </summary>
        public override void RemapAssetIds(Dictionary<ulong, ulong> oldToNewAssetIds)
        {
        }
    }
}
