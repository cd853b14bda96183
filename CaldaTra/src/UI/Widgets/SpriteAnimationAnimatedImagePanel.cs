/*
 * Plays a sprite animation by showing its current frame in a child SpriteImagePanel, which
 * ConstructPanel adds as the first child. Each Update advances a looping elapsed time and asks the
 * animation for the frame at that time. When the frame image changes, it fetches a handle for that
 * image and assigns it to the child panel. Handles per frame image are cached by serialized asset
 * id, so each image goes through the cache lookup only once. The setter stores a new handle
 * instance for any assigned animation and disposes the previous locally set one.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Graphics;
using System.Collections.Generic;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.Widgets
{
    public class SpriteAnimationAnimatedImagePanel : UIControl
    {
        #region Public Properties
        public const string PropertyNameSpriteAnimationToPlay = "SpriteAnimationAnimatedImagePanel_Animation";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayMetadata;
        private Property<ObjectHandle<SpriteAnimation>> SpriteAnimationToPlayProperty;
        public ObjectHandle<SpriteAnimation> SpriteAnimationToPlay 
        { 
            get
            {
                return SpriteAnimationToPlayProperty.Value;
            }
            set
            {
                // Only a value that was set locally is disposed afterwards; a value coming from
                // another source is not disposed here.
                ObjectHandle<SpriteAnimation> oldValue = null;
                if(SpriteAnimationToPlayProperty.ValueSourceType == Property.ValueSource.Local)
                {
                    oldValue = SpriteAnimationToPlayProperty.Value;
                }

                if (value != null)
                {
                    // A live reference asks the asset cache of the animation's origin provider;
                    // otherwise this widget's provider's cache is used. Either way the property
                    // stores a new handle instance rather than the caller's handle.
                    if (value.ReferenceIsValid)
                    {
                        SpriteAnimationToPlayProperty.Value = value.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset(value);
                    }
                    else
                    {
                        SpriteAnimationToPlayProperty.Value = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset(value);
                    }
                }
                else
                {
                    SpriteAnimationToPlayProperty.Value = value;
                }

                // The old handle is disposed only after the new one is stored.
                if(oldValue != null)
                {
                    oldValue.DisposeHandle();
                }
            }
        }
        
        #endregion Public Properties

        #region Private Fields
        /// <summary>
        /// Seconds into the current loop of the animation.
        /// </summary>
        float elapsedAnimationTime;
        ObjectHandle<SpriteImage> currentFrame;
        SpriteImagePanel childPanel;
        /// <summary>
        /// Frame handles keyed by the image's serialized asset id; entries are added and never
        /// removed.
        /// </summary>
        Dictionary<ulong, ObjectHandle<SpriteImage>> internalHandleCache;
        #endregion Private Fields

        #region Constructor
        public SpriteAnimationAnimatedImagePanel(ISystemProvider systemProvider)
            : base(systemProvider)
        {
            internalHandleCache = new Dictionary<ulong, ObjectHandle<SpriteImage>>();
        }
        #endregion Constructor

        #region Overrides
        public override void InitializeProperties()
        {
            base.InitializeProperties();
            SpriteAnimationToPlayMetadata = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameSpriteAnimationToPlay, "category", "description", true, "Template", null);

            SpriteAnimationToPlayProperty = GetProperty(SpriteAnimationToPlayMetadata, false);

            SpriteAnimationToPlayProperty.PropertyChanged += SpriteAnimationToPlayProperty_PropertyChanged;
        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            if (SpriteAnimationToPlay != null && SpriteAnimationToPlay.ReferenceIsValid)
            {
                elapsedAnimationTime += (float)time.ElapsedGameTime.TotalSeconds;
                // Wraps by one duration: with MaxDuration 1.0, an elapsed time of 0.95 plus a 0.1
                // s step becomes 0.05.
                if (elapsedAnimationTime >= SpriteAnimationToPlay.Ref.MaxDuration)
                {
                    elapsedAnimationTime -= SpriteAnimationToPlay.Ref.MaxDuration;
                }

                SpriteAnimationFrame currentAnimFrame = SpriteAnimationToPlay.Ref.FrameForGivenDuration(elapsedAnimationTime);

                // Compares the referenced images, so the child is only updated when the frame
                // image actually changes.
                if (currentFrame == null || (currentAnimFrame.FrameImage.Ref) != currentFrame.Ref)
                {
                    currentFrame = GetCachedHandleForFrame(currentAnimFrame.FrameImage.Ref);
                    // The cached handle serves to reach the image's origin provider; the handle
                    // passed to the child is a fresh one requested from that provider's asset
                    // cache.
                    currentFrame = currentFrame.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(currentFrame.Ref);
                    TryUpdateChildReference();
                    childPanel.SpriteImage = currentFrame;
                }
            }

        }

        private void SpriteAnimationToPlayProperty_PropertyChanged(object sender, PropertyChangedEventArgs<ObjectHandle<SpriteAnimation>> e)
        {
        }

        #endregion Overrides

        #region Private Methods
        private ObjectHandle<SpriteImage> GetCachedHandleForFrame(SpriteImage frame)
        {
            ObjectHandle<SpriteImage> handle;
            
            if(!internalHandleCache.TryGetValue(frame.SerializedAssetId, out handle))
            {
                handle = frame.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(frame);
                internalHandleCache.Add(frame.SerializedAssetId, handle);
            }

            return handle;
        }

        private void TryUpdateChildReference()
        {
            // Resolved lazily on the first frame change; expects Children[0] to be a
            // SpriteImagePanel, and with any other child the as-cast leaves childPanel null.
            if(childPanel == null)
            {
                childPanel = Children[0] as SpriteImagePanel;
            }
        }
        #endregion Private Methods

        #region Static Methods
        /// <summary>
        /// Builds the panel with its required SpriteImagePanel child in first position.
        /// </summary>
        public static SpriteAnimationAnimatedImagePanel ConstructPanel(ISystemProvider systemProvider)
        {
            SpriteAnimationAnimatedImagePanel panel = new SpriteAnimationAnimatedImagePanel(systemProvider);
            var imgPanel = new SpriteImagePanel(systemProvider);
            panel.AddChild(imgPanel);

            return panel;
        }
        #endregion Static Methods
        
    }
}
