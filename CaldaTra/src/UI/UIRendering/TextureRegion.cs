using System.Collections.Generic;
using ProtoBuf;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.UI.UIRendering
{
    /// <summary>
    /// A rectangle (X, Y, Width, Height in texels) cut out of a texture. Skin layout elements draw
    /// one quad per region; the theme keeps the regions it was built from.
    /// </summary>
    [ProtoContract]
    public class TextureRegion : ISerializableReferenceAsset, ISerializableAtom
    {
        public ulong SerializedAssetId { get; set; }

        /// <summary>
        /// The region has no provider of its own; it belongs to whoever loaded its texture.
        /// </summary>
        public ISystemProvider OriginSystemProvider
        {
            get
            {
                if (Texture != null && Texture.ReferenceIsValid)
                {
                    return Texture.Ref.OriginSystemProvider;
                }
                return null;
            }
        }

        public ObjectHandle<STexture> Texture { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public TextureRegion()
        {
        }

        public TextureRegion(ObjectHandle<STexture> texture, int x, int y, int width, int height)
        {
            Texture = texture;
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The texture is shared with other regions and is not unloaded with this one, so the
        /// region adds nothing to its unload group.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            if (Texture != null)
            {
                allHandlesOwned.Add(Texture);
            }
        }

        /// <summary>
        /// The region holds no resources besides its texture handle, which the cache disposes
        /// after gathering it through RetrieveAllHandles.
        /// </summary>
        public void HandleAssetUnloaded()
        {
        }

        /// <summary>
        /// The order Texture, X, Y, Width, Height must match the offsets +1 to +5 read in
        /// ReconstructFromAtoms.
        /// </summary>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(Texture);
            traceResult.Add(X);
            traceResult.Add(Y);
            traceResult.Add(Width);
            traceResult.Add(Height);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 5;
            Texture = (ObjectHandle<STexture>)thisNode.ValueAtOffset(currentIndex + 1);
            X = (int)thisNode.ValueAtOffset(currentIndex + 2);
            Y = (int)thisNode.ValueAtOffset(currentIndex + 3);
            Width = (int)thisNode.ValueAtOffset(currentIndex + 4);
            Height = (int)thisNode.ValueAtOffset(currentIndex + 5);
        }
    }
}
