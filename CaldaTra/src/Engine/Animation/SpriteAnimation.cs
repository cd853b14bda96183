/*
 * Holds a named, ordered list of frame handles and turns their per-frame durations into a timeline
 * for playback lookups. Both constructors pass the frame list and
 * initializeAnimationStartTimePerFrame to a DependentHandleMethodDefinition, and frames added or
 * removed later are registered with it or removed from it. That initializer builds a table of
 * cumulative start times, sets MaxDuration to the total, marks the animation loaded and raises
 * ObjectLoaded. The two lookup methods read that table, so it must have been built at least once
 * before they are called.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Animation
{    
    public class SpriteAnimation : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateSpriteAnimation>, ILoadable
    {
        /// <summary>
        /// Start time in seconds of each frame, parallel to AnimationFrames; null until
        /// initializeAnimationStartTimePerFrame has run.
        /// </summary>
        private float[] animationStartTimePerFrame;

        private ISystemProvider systemProvider;
        private DependentHandleMethodDefinition dependentLoad;

        public UInt64 SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider => systemProvider;

        public String AnimationName { get; set; }
        public List<ObjectHandle<SpriteAnimationFrame>> AnimationFrames { get; set; }
        public float MaxDuration { get; set; }

        public bool HasLoaded { get; private set; } = false;

        public event EventHandler ObjectLoaded;
        public event EventHandler ObjectUnloaded;

        public SpriteAnimation(String animationName, ISystemProvider systemProvider)
        {
            AnimationName = animationName;
            AnimationFrames = new List<ObjectHandle<SpriteAnimationFrame>>();
            this.systemProvider = systemProvider;
            
            dependentLoad = new DependentHandleMethodDefinition(AnimationFrames, initializeAnimationStartTimePerFrame,
                true, true, systemProvider);
        }

        internal SpriteAnimation(String animationName, List<ObjectHandle<SpriteAnimationFrame>> animationFrames, ISystemProvider systemProvider)
        {
            AnimationName = animationName;
            AnimationFrames = animationFrames;
            MaxDuration = 0;
            this.systemProvider = systemProvider;

            dependentLoad = new DependentHandleMethodDefinition(AnimationFrames, initializeAnimationStartTimePerFrame,
                true, true, systemProvider);
        }

        /// <summary>
        /// Example: frame durations 0.1, 0.2 and 0.3 give start times 0, 0.1 and 0.3 and a
        /// MaxDuration of 0.6. Every frame's Ref is read here, so each handle must resolve to a
        /// frame.
        /// </summary>
        private void initializeAnimationStartTimePerFrame(ISystemProvider systemProvider)
        {
            animationStartTimePerFrame = new float[AnimationFrames.Count];
            MaxDuration = 0;

            for (int i = 0; i < AnimationFrames.Count; i++)
            {
                animationStartTimePerFrame[i] = MaxDuration;
                MaxDuration += AnimationFrames[i].Ref.FrameDuration;
            }

            HasLoaded = true;

            if (ObjectLoaded != null)
                ObjectLoaded(this, null);
        }

        /// <summary>
        /// Scans backwards from the last frame and returns the first whose start time is at or
        /// below duration. With start times 0, 0.1 and 0.3, a duration of 0.25 gives frame 1, and
        /// anything from 0.3 up, even past MaxDuration, gives frame 2.
        /// </summary>
        public SpriteAnimationFrame FrameForGivenDuration(float duration)
        {
            for (int i = animationStartTimePerFrame.Length -1; i >= 0; i--)
            {
                if (duration >= animationStartTimePerFrame[i])
                {
                    return AnimationFrames[i].Ref;
                }
            }

            // Reached only when duration is below the first start time, which is always 0, so only
            // for negative or NaN durations. An empty frame list makes this index -1, and the
            // lookup throws.
            return AnimationFrames[AnimationFrames.Count - 1].Ref;
        }

        public SpriteAnimationFrame FrameForGivenDurationWithExtra(float duration, out float leftoverSeconds)
        {
            for (int i = animationStartTimePerFrame.Length - 1; i >= 0; i--)
            {
                if (duration >= animationStartTimePerFrame[i])
                {
                    // Leftover is the time already spent inside the chosen frame; in the example
                    // above, 0.25 gives frame 1 with 0.15 seconds left over.
                    leftoverSeconds = duration - animationStartTimePerFrame[i];
                    return AnimationFrames[i].Ref;
                }
            }

            leftoverSeconds = 0f;
            return AnimationFrames[AnimationFrames.Count - 1].Ref;
        }

        /// <summary>
        /// The frame-editing methods below do not call the initializer directly, so this is the way
        /// to rebuild the start-time table after frames or their durations change.
        /// </summary>
        public void RefreshFrameDurations()
        {
            initializeAnimationStartTimePerFrame(systemProvider);
        }

        // Creation methods
        public void InsertFrame(SpriteAnimationFrame frame, int index)
        {
            // The frame is registered with the asset cache to get a handle, which is both stored
            // in the list and added as a load dependency.
            var frameHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(frame);

            AnimationFrames.Insert(index, frameHandle);

            dependentLoad.AddNewDependency(frameHandle, systemProvider);
        }

        public void AddFrame(SpriteAnimationFrame frame)
        {
            InsertFrame(frame, AnimationFrames.Count);
        }

        public void RemoveFrame(SpriteAnimationFrame frame)
        {
            // First throws InvalidOperationException when no handle has the frame's id. RemoveAll
            // then drops every handle with that id, but only the first match is removed as a
            // dependency.
            var correctHandle = AnimationFrames.First((a) => a.SerializedReferenceId == frame.SerializedAssetId);

            AnimationFrames.RemoveAll((a) => a.SerializedReferenceId == frame.SerializedAssetId);

            dependentLoad.RemoveDependency(correctHandle);
        }

        // Serialization
        public SurrogateSpriteAnimation TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateSpriteAnimation(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
            => TransformToSerializableTyped(serializationContext);

        public void Load(ISystemProvider systemProvider)
        {}

        public void Unload(ISystemProvider systemProvider)
        {}

        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
            throw new NotImplementedException();
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            throw new NotImplementedException();
        }

        public void HandleAssetUnloaded()
        {
            throw new NotImplementedException();
        }
    }
}
