/*
 * Describes one request to play a sprite animation, with flags for horizontal and vertical
 * flipping, looping and holding the last frame. The four flags are protobuf members 1 to 4. The
 * animation reference is not a proto member and travels as a separate atom:
 * RetrieveSerializableAtoms appends it, and ReconstructFromAtoms reads it back at offset
 * currentIndex + 1 from thisNode.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.Engine.Animation
{
    [ProtoContract]
    public class ScriptedSpriteAnimationToPlay : ISerializableAtom
    {
        public SafeLoadAssetReference<SpriteAnimation> AnimationToPlay { get; set; }

        [ProtoMember(1)]
        public bool FlipX { get; set; }
        [ProtoMember(2)]
        public bool FlipY { get; set; }
        [ProtoMember(3)]
        public bool Loop { get; set; }
        [ProtoMember(4)]
        public bool HoldLastFrame { get; set; }

        public ScriptedSpriteAnimationToPlay() { }
        public ScriptedSpriteAnimationToPlay(SafeLoadAssetReference<SpriteAnimation> animationToPlay)
        {
            AnimationToPlay = animationToPlay;
            FlipX = false;
            FlipY = false;
            Loop = false;
            HoldLastFrame = false;
        }
        public ScriptedSpriteAnimationToPlay(SafeLoadAssetReference<SpriteAnimation> animationToPlay, bool flipX, bool flipY, bool loop, bool holdLastFrame)
        {
            AnimationToPlay = animationToPlay;
            FlipX = flipX;
            FlipY = flipY;
            Loop = loop;
            HoldLastFrame = holdLastFrame;
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // Exactly one child atom, the animation reference, so the atoms written by
            // RetrieveSerializableAtoms and the count reported here must change together.
            totalChildren = 1;

            AnimationToPlay = (SafeLoadAssetReference<SpriteAnimation>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(AnimationToPlay);
        }
    }
}
