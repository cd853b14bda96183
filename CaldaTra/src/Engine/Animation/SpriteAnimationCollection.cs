using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;


using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;


namespace CaldaTra.Engine.Animation
{
    /// <summary>
    /// Main surface on which CaldaTra manages animations that consist of lists of SpriteAnimations archived in the 
    /// NamesToSpriteAnimations dictionary
    /// 
    /// NOTES
    ///     * This is one of the few classes that's thrown around in non Reference-form during run-time, use it directly
    /// </summary>
    public class SpriteAnimationCollection : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateSpriteAnimationCollection>
    {
        public ulong SerializedAssetId { get; set; }

        public ISystemProvider OriginSystemProvider => systemProvider;

        /// <summary>
        /// Collection of string keys to inner SpriteAnimation values
        /// </summary>
        public Dictionary<string, ObjectHandle<SpriteAnimation>> NamesToSpriteAnimations;

        /// <summary>
        /// Internal reference to the systemProvider that owns this
        /// </summary>
        private ISystemProvider systemProvider;

        /// <summary>
        /// The Aesprite-borne dimensioning system for _normal_ animations; may change down the road to have more than one normal form
        /// </summary>
        public int DefaultAnimationFrameDimensions { get; set; }

        public SpriteAnimationCollection(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            DefaultAnimationFrameDimensions = 16;
            NamesToSpriteAnimations = new Dictionary<string, ObjectHandle<SpriteAnimation>>();
        }

        internal SpriteAnimationCollection(Dictionary<string, ObjectHandle<SpriteAnimation>> namesToSpriteAnimations, int DefaultAnimationFrameDimensions,
            ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.DefaultAnimationFrameDimensions = DefaultAnimationFrameDimensions;
            // A value of zero is treated as unset and replaced with the same default of 16 that
            // the public constructor uses.
            if(this.DefaultAnimationFrameDimensions == default(int))
            {
                this.DefaultAnimationFrameDimensions = 16;
            }

            // The dictionary is copied, so later changes to the caller's dictionary do not affect
            // this collection. The handles inside are shared, not duplicated.
            NamesToSpriteAnimations = new Dictionary<string, ObjectHandle<SpriteAnimation>>(namesToSpriteAnimations);
        }

        public bool CanRenameAnimation(SpriteAnimation anim, string newName)
        {
            // Renaming an animation to the name it already has is allowed, even though that key
            // exists.
            if (this.NamesToSpriteAnimations.ContainsKey(newName) && !anim.AnimationName.Equals(newName))
            {
                return false;
            }

            else
            {
                return true;
            }
        }

        public void RenameAnimation(SpriteAnimation anim, string newName)
        {
            ObjectHandle<SpriteAnimation> trueObj;
            // If anim is null, has no name, or is not stored under its current name, the handle
            // stored under newName is used instead. This throws KeyNotFoundException when newName
            // is absent.
            if (anim == null || anim.AnimationName == null || !this.NamesToSpriteAnimations.TryGetValue(anim.AnimationName, out trueObj))
            {
                trueObj = this.NamesToSpriteAnimations[newName];
            }
            // This is a reference comparison. Only the exact instance held by this collection may
            // be renamed.
            if (anim != trueObj.Ref)
            {
                systemProvider.GetSystem<ILogSystem>().LogError("AnimationCollection {0} cannot rename animation {1}:{2} with name {3}", SerializedAssetId,
                    trueObj.Ref.AnimationName, trueObj.SerializedReferenceId, newName); 
                return;
            }

            if (!CanRenameAnimation(anim, newName))
            {
                systemProvider.GetSystem<ILogSystem>().LogError("AnimationCollection {0} cannot rename animation {1}:{2} with name {3} due to name clash", SerializedAssetId, 
                    trueObj.Ref.AnimationName, trueObj.SerializedReferenceId, newName);
                return;
            }

            // The old key is removed before the new one is added. When both names are equal, the
            // entry is re-added under the same key and is not lost.
            this.NamesToSpriteAnimations.Remove(trueObj.Ref.AnimationName);
            this.NamesToSpriteAnimations[newName] = trueObj;
            // The animation's own name is updated last, so it matches the key it is now stored
            // under.
            trueObj.Ref.AnimationName = newName;
        }

        /// <summary>
        /// Meant to be used for changing scale systems from a default; Resizes 
        /// NOTE: THIS WILL CRASH IF THERE IS MORE THAN ONE FRAME IN YOUR ANIMATION FRAME SET.
        /// </summary>
        /// <param name="dimensions"></param>
        public void ResizeEmpty(int dimensions)
        {
            // With no animations, animations[0] throws ArgumentOutOfRangeException. Only a collection
            // holding exactly one animation with exactly one frame gets resized.
            var animations = this.NamesToSpriteAnimations.Values.ToList();
            if(animations.Count > 1)
            {
                throw new NotSupportedException("ROBIN YOU SAID NO");
            }
            SpriteAnimation curr = animations[0].Ref;
            if(curr.AnimationFrames.Count > 1)
            {
                throw new NotSupportedException("ROBIN YOU DEF SAID NO FFS");
            }

            // Rectangle is a struct, so this is a copy. It has to be edited and then assigned
            // back.
            var rect = curr.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
            // The frame becomes square, with width and height both set to dimensions.
            rect.Width = dimensions;
            rect.Height = dimensions;
            curr.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle = rect;
            // The atlas is recalculated only after the new source rectangle has been stored.
            curr.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.RecalculateDueToResize(dimensions);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            // The untyped interface method forwards to the typed version, so both return the same
            // kind of surrogate.
            return TransformToSerializableTyped(serializationContext);
        }

        public SurrogateSpriteAnimationCollection TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateSpriteAnimationCollection(this, serializationContext);
        }

        /// <summary>
        /// The animations stay loaded: an animation handle may be held elsewhere too.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            allHandlesOwned.AddRange(NamesToSpriteAnimations.Values);
        }

        /// <summary>
        /// The animation handles are disposed by the asset cache; nothing else is held.
        /// </summary>
        public void HandleAssetUnloaded()
        {
        }
    }
}
