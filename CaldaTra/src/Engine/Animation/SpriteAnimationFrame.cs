/*
 * Pairs a sprite image handle with how long the frame shows, and keeps the system provider it was
 * built with. One constructor gets that handle from the asset cache system, the other takes a
 * ready handle. Serialization goes through a surrogate frame, and the untyped transform simply
 * calls the typed one. The frame reports its image handle when asked but does nothing in its
 * unload hooks.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Animation {
    public class SpriteAnimationFrame : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateSpriteAnimationFrame>, ISerializableTransformSource {
        public const float DefeaultFrameDuration = 0.2f;

        private ISystemProvider systemProvider;

        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider {
            get {
                return systemProvider;
            }
        }

        public float FrameDuration {
            get;
            set;
        }

        public ObjectHandle<SpriteImage> FrameImage {
            get;
            private set;
        }

        public SpriteAnimationFrame(SpriteImage frameImage, float frameDuration, ISystemProvider systemProvider) {
            this.systemProvider = systemProvider;
            // The provider is dereferenced here, so it must not be null for this constructor; the
            // frame keeps only the handle the cache returns, not the image.
            this.FrameImage = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(frameImage);
            this.FrameDuration = frameDuration;
        }

        public SpriteAnimationFrame(ObjectHandle<SpriteImage> frameImage, float frameDuration, ISystemProvider systemProvider) {
            this.systemProvider = systemProvider;
            // The handle is stored as given, without asking the asset cache, so it may be null.
            this.FrameImage = frameImage;
            this.FrameDuration = frameDuration;
        }

        ///<inheritdoc/>
        public SurrogateSpriteAnimationFrame TransformToSerializableTyped(StraySerializationContext serializationContext) {
            return new SurrogateSpriteAnimationFrame(this, serializationContext);
        }

        ///<inheritdoc/>
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext) {
            return TransformToSerializableTyped(serializationContext);
        }

        /// <summary>
        /// The frame image belongs to its atlas, so it stays loaded.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload) {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned) {
            // A null handle, possible through the handle-taking constructor, is left out of the
            // list.
            if (FrameImage != null) {
                allHandlesOwned.Add(FrameImage);
            }
        }

        /// <summary>
        /// The image handle is disposed by the asset cache; nothing else is held.
        /// </summary>
        public void HandleAssetUnloaded() {
        }
    }
}
