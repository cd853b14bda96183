using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Engine.ContentTypes;

/// <summary>
/// Represents a rectangular sprite image as a region within a specified atlas texture, providing access to the source
/// rectangle and atlas.
/// </summary>
/// <remarks>SpriteImage defines a sub-region of a larger texture atlas, enabling efficient management and rendering
/// of individual sprite images. This class is commonly used in rendering systems that require texture atlases for
/// batching or minimizing texture bindings. The associated SpriteAtlas must remain valid for the lifetime of the
/// SpriteImage.</remarks>
public partial class SpriteImage : ISerializableReferenceAsset, ILoadable,
    ISerializableTransformSource<SurrogateSpriteImage>
{
    /// <summary>
    /// A dependent load method that requires the SpriteAtlas to be ready in its loading process before trying to load itself.
    /// </summary>
    DependentHandleMethodDefinition dependentLoad;
    ISystemProvider systemProvider;
    
    /// <summary>
    /// The rectangle region this sprite image occupies within its source atlas. Because SpriteImages are not responsible for handling their own atlas loading, a SpriteImage cannot modify its own SourceRectangle because it has no way of guaranteeing that any of its atlases will properly update.
    /// </summary>
    public Rectangle SourceRectangle { get; internal set; }
    /// <summary>
    /// The atlas this image occupies a portion of.
    /// </summary>
    public SpriteAtlas SourceAtlas { get { return this.SourceAtlasHandle.Ref; } }
    /// <summary>
    /// The atlas this image occupies a portion of, in handle form.
    /// </summary>
    public ObjectHandle<SpriteAtlas> SourceAtlasHandle { get; private set; }

    public ulong SerializedAssetId { get; set; }
    public ISystemProvider OriginSystemProvider
    {
        get { return this.systemProvider; }
    }

    public bool HasLoaded { get; private set; }
    public event EventHandler ObjectLoaded;
    public event EventHandler ObjectUnloaded;
    /// <summary>
    /// Event invoked when this image's source atlas has recalculated new buffers and pushed them to its texture.
    /// </summary>
    public event EventHandler OnBuffersModified;

    internal SpriteImage(ObjectHandle<SpriteAtlas> sourceAtlas, Rectangle sourceRectangle, ISystemProvider systemProvider)
    {
        this.SourceRectangle = sourceRectangle;
        this.SourceAtlasHandle = sourceAtlas;

        this.systemProvider = systemProvider;

        HasLoaded = false;

        // Load runs through this dependency on SourceAtlasHandle instead of being called directly,
        // so the image loads only once its atlas is ready.
        dependentLoad = new DependentHandleMethodDefinition([this.SourceAtlasHandle], Load, true, true, systemProvider);
    }

    public SpriteImage(SpriteAtlas sourceAtlas, Rectangle sourceRectangle, ISystemProvider systemProvider)
    {
        this.SourceRectangle = sourceRectangle;
        this.SourceAtlasHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(sourceAtlas);

        this.systemProvider = systemProvider;

        HasLoaded = false;

        dependentLoad = new DependentHandleMethodDefinition([this.SourceAtlasHandle], Load, true, true, systemProvider);
    }

    /// <summary>
    /// Scans only the pixels inside SourceRectangle and returns false at the first one that is not
    /// fully Transparent. Requires the atlas and its texture to be present. Example: on a 256-wide
    /// texture, pixel (x 10, y 2) is read at index 2*256+10 = 522.
    /// </summary>
    public bool IsEmpty()
    {
        STexture sourceTexture = this.SourceAtlas.Texture.Ref;
        Color[] sourceData = sourceTexture.GetColorArrayReference();
        bool emptyCheck = true;
        for (int y = SourceRectangle.Top; y < SourceRectangle.Bottom; y++)
        {
            for (int x = SourceRectangle.Left; x < SourceRectangle.Right; x++)
            {
                int colorIndex = (y * sourceTexture.Width) + x;
                Color readColor = sourceData[colorIndex];
                if (readColor != Color.Transparent)
                {
                    emptyCheck = false;
                    return emptyCheck;
                }
            }
        }
        
        return emptyCheck;
    }

    void SourceAtlasHandle_ReferenceChanged(object sender, ReferenceChangedEventArgs<SpriteAtlas> e)
    {
        if (e.NewValue != null)
        {
            Load(systemProvider);
        }
    }

    /// <summary>
    /// The buffer handler is attached before the HasLoaded check, so every call with an atlas
    /// present adds another subscription, even after the image has loaded.
    /// </summary>
    public void Load(ISystemProvider systemProvider)
    {
        if (this.SourceAtlas != null)
        {
            this.SourceAtlas.OnBuffersModified += SourceAtlas_OnBuffersModified;
        }
        
        // Load is idempotent for ObjectLoaded: the event is raised only on the first transition to
        // loaded.
        if (HasLoaded) return;
        HasLoaded = true;

        if (ObjectLoaded != null)
            ObjectLoaded(this, null);
    }

    /// <summary>
    /// Forwards the atlas notification with this image as sender, so listeners see the image rather
    /// than the atlas.
    /// </summary>
    void SourceAtlas_OnBuffersModified(object sender, EventArgs e)
    {
        if (OnBuffersModified != null)
            OnBuffersModified(this, null);
    }

    /// <summary>
    /// Unload does not detach the atlas handler, so OnBuffersModified can still fire after
    /// unloading.
    /// </summary>
    public void Unload(ISystemProvider systemProvider)
    {
        if (!HasLoaded) return;
        HasLoaded = false;

        if (ObjectUnloaded != null)
            ObjectUnloaded(this, null);
    }

    public SurrogateSpriteImage TransformToSerializableTyped(StraySerializationContext serializationContext)
    {
        return new SurrogateSpriteImage(this, serializationContext);
    }

    public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
    {
        return TransformToSerializableTyped(serializationContext);
    }

    /// <summary>
    /// The atlas is shared by all its images, so it stays loaded.
    /// </summary>
    public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
    {
    }

    public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
    {
        if (SourceAtlasHandle != null)
            allHandlesOwned.Add(SourceAtlasHandle);
    }

    /// <summary>
    /// Detaches from the atlas, which Unload leaves attached, so a later atlas rebuild no longer
    /// reaches this image.
    /// </summary>
    public void HandleAssetUnloaded()
    {
        if (SourceAtlasHandle != null && SourceAtlasHandle.ReferenceIsValid)
        {
            SourceAtlas.OnBuffersModified -= SourceAtlas_OnBuffersModified;
        }
    }
}
