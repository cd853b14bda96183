/*
 * Plain data classes for an exported sprite animation collection. A collection has a list of
 * texture atlases, each with a texture file name, border, padding, size and sprite source
 * rectangles. It also has a list of named animations whose frames point at a sprite through an
 * atlas index and a sprite index, and each frame carries a duration in seconds. ImageSourceData
 * mirrors an XNA Rectangle so it can be stored as four integers and converted back.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.AssetManagement.Models
{
    public class AssetData
    {
        public const string SpriteAnimationCollectionV1 = "SpriteAnimationCollection:1";
        public string ExportedAssetId { get; set; }
        public string PreviewImageName { get; set; }
        public string AssetType { get; set; }
    }

    public class ImageSourceData
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public ImageSourceData() { }
        /// <summary>
        /// Copies the four rectangle fields; ToRectangle rebuilds an equal Rectangle from them.
        /// </summary>
        public ImageSourceData(Rectangle src)
        {
            X = src.X;
            Y = src.Y;
            Width = src.Width;
            Height = src.Height;
        }

        public Rectangle ToRectangle()
        {
            return new Rectangle(X, Y, Width, Height);
        }
    }

    public class SpriteAnimationCollectionData : AssetData
    {
        public List<SpriteAtlasData> Atlases { get; set; }
        public List<SpriteAnimationData> Animations { get; set; }
    }

    public class SpriteAnimationData
    {
        public string AnimationName { get; set; }
        public List<SpriteAnimationFrameData> Frames { get; set; }
    }

    public class SpriteAnimationFrameData
    {
        public int SpriteAtlasIndex { get; set; }
        public int SpriteIndex { get; set; }
        public float FrameDurationInSeconds { get; set; }
    }

    public class SpriteAtlasData
    {
        public string TextureFileName { get; set; }
        public List<SpriteAtlasImageData> Sprites { get; set; }

        public int TextureBorder { get; set; }
        public int SpritePadding { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class SpriteAtlasImageData
    {
        public int Id { get; set; }
        public ImageSourceData Source { get; set; }
    }
}
