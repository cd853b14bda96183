using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using CaldaTra.Engine.Properties;

using CaldaTra.Engine.Entities;

using CaldaTra.Engine.Systems;

using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Animation;
using Microsoft.Xna.Framework.Content;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// Frame-based sprite animator. A non-default animation that neither loops nor holds falls back
    /// to DefaultAnimation when it ends. The default itself always loops, or holds if it has one
    /// frame.
    /// </summary>
    public class CSpriteAnimator : ComponentBase
    {
        /// <summary>
        /// These names are kept only so the V1 to V2 converter can clear the old serialized values.
        /// </summary>
        public const string Deprecated_PropertyNameAnimationCollection = "SpriteAnimationCollection";
        public const string Deprecated_PropertyNameIsLooping = "SpriteAnimatorIsLooping";
        public const string Deprecated_PropertyNameHoldOnFinish = "SpriteAnimator_HoldOnFinish";
        public const string Deprecated_PropertyNameCurrentAnimation = "SpriteAnimatorCurrentAnimation";
        public const string Deprecated_PropertyNameCurrentAnimationTime = "SpriteAnimationCurrentTime";
        public const string Deprecated_PropertyNameCurrentAnimationFrame = "SpriteAnimationCurrentFrame";

        public const string PropertyNameDefaultAnimation = "SpriteAnimatorDefaultAnimation";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> DefaultAnimationMetadata;
        private Property<ObjectHandle<SpriteAnimation>> DefaultAnimationProperty;

        private ILogSystem log;
        private IAssetCacheSystem assetCache;

        /// <summary>
        /// The handle that represents our currently set Animation
        /// </summary>
        public ObjectHandle<SpriteAnimation> CurrentAnimation { get; private set; }
        /// <summary>
        /// How much time this animation has been playing within its total duration using the Core clock.
        /// </summary>
        public float AnimationTime { get; private set; }
        /// <summary>
        /// The raw animation this sprite is using (the animation data, not the handle)
        /// </summary>
        public SpriteAnimation CurrentAnimationRaw { get; private set; }
        /// <summary>
        /// The diagnosed current frame, looped or otherwise.
        /// </summary>
        public SpriteAnimationFrame CurrentAnimationFrame { get; private set; }
        /// <summary>
        /// This animation's totally duration using the core clock.
        /// </summary>
        public float CurrentAnimationDuration { get; private set; }
        /// <summary>
        /// The time elapsed since our current animation began
        /// </summary>
        public float CurrentAnimationElapsed { get; private set; }
        /// <summary>
        /// The duration of the current frame being displayed
        /// </summary>
        public float CurrentFrameDuration { get; private set; }
        /// <summary>
        /// the amount of time that the current frame has been displayed
        /// </summary>
        public float CurrentFrameElapsed { get; private set; }
        /// <summary>
        /// Should we loop back to the beginning of our sequence when we finish?
        /// </summary>
        public bool IsLooping { get; private set; }
        /// <summary>
        /// The default state. i.e. when there is no other animation to play, then the general 'idle' animation should kick-in.
        /// </summary>
        public bool IsDefault { get; private set; }
        /// <summary>
        /// If we should just continue to play and update this single frame.
        /// </summary>
        public bool IsSingleFrame { get; private set; }
        /// <summary>
        /// Should we stop updating when we hit the end of the animation, or should we continue looping back to the first frame?
        /// </summary>
        public bool HoldLastFrame { get; private set; }
        /// <summary>
        /// Flips the sprite on the local axes.
        /// </summary>
        public bool FlipX { get; private set; }

        /// <summary>
        /// Flips the sprite on the local axes.
        /// </summary>
        public bool FlipY { get; private set; }

        /// <summary>
        /// If the animator is not updating at all. Enabled with HoldOnFinish; disabled if restarting.
        /// </summary>
        public bool IsSleeping { get; private set; }

        public ObjectHandle<SpriteAnimation> DefaultAnimation { 
            get
            {
                return DefaultAnimationProperty.Value;
            }
            set
            {
                DefaultAnimationProperty.Value = value;
            }
        }

        public CSpriteAnimator(ISystemProvider systemProvider) : base(systemProvider)
        {
            this.log = systemProvider.GetSystem<ILogSystem>();
            this.assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            animationHandleCache = new Dictionary<ulong, ObjectHandle<SpriteAnimation>>();
            animationFrameHandleCache = new Dictionary<ulong, ObjectHandle<SpriteAnimationFrame>>();
        }

        public CSpriteAnimator(SpriteAnimation defaultAnimation, ISystemProvider systemProvider) : this(systemProvider)
        {
            DefaultAnimation = assetCache.RequestHandleForAsset(defaultAnimation);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            DefaultAnimationMetadata = CreateProperty(CSpriteAnimator.PropertyNameDefaultAnimation, "category", "description", true, "Template", (ObjectHandle<SpriteAnimation>)null);

            DefaultAnimationProperty = GetProperty(DefaultAnimationMetadata);
        }

        /// <summary>
        /// Updates the animation to a given time.
        /// if it's beyond the total length, it will be looped back round.
        /// </summary>
        /// <param name="deltaTime"></param>
        private void HandleUpdate(float deltaTime)
        {
            if (IsSleeping)
            { return; }

            // Time is checked against the whole animation before the frame, so overshooting the
            // end is handled once by HandleAnimationFinish and not also as a frame change.
            float testAnimTime = CurrentAnimationElapsed + deltaTime;

            if (testAnimTime >= CurrentAnimationDuration)
            {
                // The overshoot carries into the next cycle. With duration 1.0, elapsed 0.9 and
                // delta 0.25, the next run starts at 0.15.
                HandleAnimationFinish((testAnimTime) - CurrentAnimationDuration);
            }
            else
            {
                CurrentAnimationElapsed = testAnimTime;

                float testFrameTime = CurrentFrameElapsed + deltaTime;
                // Only one frame boundary is crossed per update. The leftover goes to
                // FrameForGivenDurationWithExtra, which picks the frame from the total animation
                // time.
                if (testFrameTime >= CurrentFrameDuration)
                {
                    float newAnimationTime = testAnimTime;
                    HandleFrameFinish(testFrameTime - CurrentFrameDuration, newAnimationTime);
                }
                else
                {
                    CurrentFrameElapsed = testFrameTime;
                }
            }
        }
        /// <summary>
        /// Logic for when the animation completes
        /// </summary>
        /// <param name="extraTime"></param>
        private void HandleAnimationFinish(float extraTime)
        {
            // Holding takes priority over looping. Sleeping freezes the animator on its current
            // frame until SetCurrentAnimation or ResetAnimationToStart wakes it.
            if (HoldLastFrame)
            {
                IsSleeping = true;
                return;
            }
            else
            {
                if (IsDefault || IsLooping)
                {
                    // A single-frame default or looping animation sleeps at the end instead of
                    // restarting, since restarting would show the same frame.
                    if (IsSingleFrame)
                    {
                        IsSleeping = true;
                        return;
                    }
                    else
                    {
                        ResetAnimationToStart(extraTime);
                        return;
                    }
                }
                else
                {
                    // Falls back to the default with the overshoot carried over. Without a valid
                    // default there is nothing to fall back to, so the animator sleeps.
                    if (DefaultAnimation == null || !DefaultAnimation.ReferenceIsValid)
                    {
                        IsSleeping = true;
                        return;
                    }
                    SetCurrentAnimation(DefaultAnimation.Ref, extraTime, false, false, false, false);
                }
            }
        }

        /// <summary>
        /// Logic for when the current frame completes and we move to the next
        /// </summary>
        /// <param name="extraFrameTime"></param>
        private void HandleFrameFinish(float extraFrameTime, float newAnimationTime)
        {
            //figure out what the new animation time for our neww frame is going to be.
            //total time - frame time = extra time so, frame time = total time - extra time.
            
            //pass this new animation time into a custom function on our animation that gets us our new frame, the extra time beyond this frame, and our total animation length.

            float extraTime = 0;
            // newAnimationTime is the total elapsed animation time, not time within the frame. The
            // lookup returns the frame at that point and how far into it we are.
            SpriteAnimationFrame newFrame = CurrentAnimationRaw.FrameForGivenDurationWithExtra(newAnimationTime, out extraTime);

            SetCurrentFrame(newFrame, extraTime);
        }
        /// <summary>
        /// How we transition to a new animation.
        /// </summary>
        /// <param name="curAnimation"></param>
        /// <param name="leftoverTime"></param>
        /// <param name="loop"></param>
        /// <param name="holdLastFrame"></param>
        private void SetCurrentAnimation(SpriteAnimation curAnimation, float leftoverTime, bool loop, bool holdLastFrame, bool flipX, bool flipY)
        {
            // Wake first so that a held or finished animator resumes as soon as a new animation is
            // set.
            IsSleeping = false;

            CurrentAnimationRaw = curAnimation;
            CurrentAnimation = TryGetSpriteAnimationFromCache(curAnimation);

            // The duration and elapsed values must be set before the frame is resolved, because
            // HandleUpdate compares against them next tick.
            this.CurrentAnimationDuration = curAnimation.MaxDuration;
            this.CurrentAnimationElapsed = leftoverTime;

            FlipX = flipX;
            FlipY = flipY;

            float extraTime = 0;
            SpriteAnimationFrame newFrame = CurrentAnimationRaw.FrameForGivenDurationWithExtra(leftoverTime, out extraTime);

            SetCurrentFrame(newFrame, extraTime);

            // IsDefault is based on equality with the default's referenced asset. It drives the
            // forced loop or hold below, which overrides the caller's loop and hold arguments.
            if (DefaultAnimation != null && curAnimation.Equals(DefaultAnimation.Ref))
            {
                IsDefault = true;
            }
            else
            {
                IsDefault = false;
            }

            if(curAnimation.AnimationFrames.Count == 1)
            {
                IsSingleFrame = true;
            }
            else
            {
                IsSingleFrame = false;
            }


            IsLooping = loop;
            HoldLastFrame = holdLastFrame;

            // Without this the default would end and fall back to itself every cycle. Single
            // frames hold, and longer ones loop.
            if (IsDefault)
            {
                if (IsSingleFrame)
                {
                    HoldLastFrame = true;
                }
                else
                {
                    IsLooping = true;
                }
            }
        }
        /// <summary>
        /// Logic for actually setting the frame.
        /// </summary>
        /// <param name="curFrame"></param>
        /// <param name="frameElapsed"></param>
        private void SetCurrentFrame(SpriteAnimationFrame curFrame, float frameElapsed)
        {
            this.CurrentAnimationFrame = curFrame;
            CurrentFrameDuration = CurrentAnimationFrame.FrameDuration;
            CurrentFrameElapsed = frameElapsed;
        }

        private void ResetAnimationToStart(float animationLeftOverTime)
        {
            IsSleeping = false;

            float extraTime = 0;
            SpriteAnimationFrame newFrame = CurrentAnimationRaw.FrameForGivenDurationWithExtra(animationLeftOverTime, out extraTime);

            SetCurrentFrame(newFrame, extraTime);

            // Elapsed time restarts at the overshoot rather than zero, which keeps looping in step
            // with the clock.
            CurrentAnimationElapsed = animationLeftOverTime;
        }

        #region animation
        public void Update(float deltaTime)
        {
            // Starts the default lazily on the first update, once its handle is valid and it
            // yields a frame at time zero.
            if(CurrentAnimation == null && DefaultAnimation != null && DefaultAnimation.ReferenceIsValid && DefaultAnimation.Ref.FrameForGivenDuration(0) != null)
            {
                StartAnimation(DefaultAnimation.Ref, true, false, false);
            }

            // HandleUpdate reads CurrentAnimationRaw, so it needs an animation set either before
            // this or by the block above.
            HandleUpdate(deltaTime);
        }

        //if we're attempting to set ourselves to the same animation that we're already playing, then whatever the 'restart' bool is set to
        //dictates if we simply continue playing or whether we restart the animation.
        //Left out, the flags neither restart the current animation nor hold the last frame, and the new animation loops.
        public void StartAnimation(SpriteAnimation newAnimation, bool restart = false, bool looping = true, bool holdOnFinish = false, bool flipX = false, bool flipY = false)
        {
            // The same animation without restart keeps its timing and only updates the flip. Loop
            // and hold settings stay as they were.
            if (newAnimation.Equals(CurrentAnimationRaw))
            {
                if (restart == true)
                {
                    SetCurrentAnimation(newAnimation, 0, looping, holdOnFinish, flipX, flipY);
                }
                else
                {
                    FlipX = flipX;
                    FlipY = flipY;
                }
            }
            else
            {
                SetCurrentAnimation(newAnimation, 0, looping, holdOnFinish, flipX, flipY);
            }
        }
        #endregion

        #region serverstuff


        public void RemoveAnimationFromCache(SpriteAnimation toRemove)
        {
            ObjectHandle<SpriteAnimation> found;

            // The key is the asset id. Unsubscribing first stops the dispose callback from
            // touching the cache after removal.
            if(animationHandleCache.TryGetValue(toRemove.SerializedAssetId, out found))
            {
                found.HandleDisposed -= Handle_HandleDisposed;
                animationHandleCache.Remove(toRemove.SerializedAssetId);
            }
        }


        /// <summary>
        /// Gets or sets a SpriteAnimation in our cache of them. Does not accept duplicates.
        /// </summary>
        /// <param name="animation"></param>
        /// <returns></returns>
        private ObjectHandle<SpriteAnimation> TryGetSpriteAnimationFromCache(SpriteAnimation animation)
        {
            ObjectHandle<SpriteAnimation> found;

            if (animationHandleCache.TryGetValue(animation.SerializedAssetId, out found))
            {
                // Stale handles (invalid or not loaded) are dropped and re-requested so that
                // CurrentAnimation is never a dead handle.
                if(found.ReferenceIsValid && found.HasLoaded)
                {
                    return animationHandleCache[animation.SerializedAssetId];
                }
                else
                {
                    found.HandleDisposed -= Handle_HandleDisposed;
                    // Entries are stored by the handle's SerializedReferenceId but looked up by
                    // the asset's SerializedAssetId. The two must match for the cache to hit.
                    animationHandleCache.Remove(found.SerializedReferenceId);
                }
            }
            

            ObjectHandle<SpriteAnimation> newItem = assetCache.RequestHandleForAsset(animation);
            newItem.HandleDisposed += Handle_HandleDisposed;
            animationHandleCache[newItem.SerializedReferenceId] = newItem;

            return newItem;
        }

        /// <summary>
        /// Gets or sets a SpriteAnimationFrame in our cache of them. Does not accept duplicates.
        /// </summary>
        /// <param name="animationFrame"></param>
        /// <returns></returns>
        private ObjectHandle<SpriteAnimationFrame> TryGetSpriteAnimationFrameFromCache(SpriteAnimationFrame animationFrame)
        {
            ObjectHandle<SpriteAnimationFrame> found;

            if (animationFrameHandleCache.TryGetValue(animationFrame.SerializedAssetId, out found))
            {
                if (found.ReferenceIsValid && found.HasLoaded)
                {
                    return animationFrameHandleCache[animationFrame.SerializedAssetId];
                }
                else
                {
                    found.HandleDisposed -= SpriteAnimationFrameHandle_HandleDisposed1;
                    animationFrameHandleCache.Remove(found.SerializedReferenceId);
                }
            }


            ObjectHandle<SpriteAnimationFrame> newItem = assetCache.RequestHandleForAsset(animationFrame);
            newItem.HandleDisposed += SpriteAnimationFrameHandle_HandleDisposed1;
            animationFrameHandleCache[newItem.SerializedReferenceId] = newItem;

            return newItem;
        }

        private Dictionary<ulong, ObjectHandle<SpriteAnimation>> animationHandleCache;
        private Dictionary<ulong, ObjectHandle<SpriteAnimationFrame>> animationFrameHandleCache;

        /// <summary>
        /// Disposed handles remove themselves, so the cache never keeps a handle the asset cache
        /// has released.
        /// </summary>
        private void SpriteAnimationFrameHandle_HandleDisposed1(object sender, ObjectHandleDisposedArgs e)
        {
            var handle = (ObjectHandle<SpriteAnimationFrame>)sender;
            handle.HandleDisposed -= SpriteAnimationFrameHandle_HandleDisposed1;
            animationFrameHandleCache.Remove(handle.SerializedReferenceId);
        }


        private void Handle_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
        {
            var handle = (ObjectHandle<SpriteAnimation>)sender;
            handle.HandleDisposed -= Handle_HandleDisposed;
            animationHandleCache.Remove(handle.SerializedReferenceId);
        }

        /// <summary>
        /// for debugging purposes
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("CSpriteAnimator: Current: {0} CurrentTime: {1}",
                CurrentAnimationRaw != null ? CurrentAnimationRaw.AnimationName : "Invalid", CurrentAnimationElapsed);
        }

        public static object CSpriteAnimatorConvert_V0_V1(object v0Object, StraySerializationContext serializationContext)
        {
            return v0Object as CSpriteAnimator;
        }
        /// <summary>
        /// V1 to V2 clears the deprecated runtime-state properties. Playback state is then rebuilt
        /// at run time from the default animation.
        /// </summary>
        public static object CSpriteAnimatorConvert_V1_V2(object v0Object, StraySerializationContext serializationContext)
        {
            var componentObj = v0Object as CSpriteAnimator;

            if(componentObj.HasPropertyWithName(Deprecated_PropertyNameCurrentAnimation))
            {
                componentObj.SetValue<ObjectHandle<SpriteAnimation>>(Deprecated_PropertyNameCurrentAnimation, null);
            }

            if (componentObj.HasPropertyWithName(Deprecated_PropertyNameCurrentAnimationFrame))
            {
                componentObj.SetValue<ObjectHandle<SpriteAnimationFrame>>(Deprecated_PropertyNameCurrentAnimationFrame, null);
            }

            if (componentObj.HasPropertyWithName(Deprecated_PropertyNameCurrentAnimationTime))
            {
                componentObj.SetValue<float>(Deprecated_PropertyNameCurrentAnimationTime, 0);
            }

            if (componentObj.HasPropertyWithName(Deprecated_PropertyNameHoldOnFinish))
            {
                componentObj.SetValue<bool>(Deprecated_PropertyNameHoldOnFinish, false);
            }

            if (componentObj.HasPropertyWithName(Deprecated_PropertyNameIsLooping))
            {
                componentObj.SetValue<bool>(Deprecated_PropertyNameIsLooping, false);
            }

            return componentObj;
        }
        #endregion
    }
}
