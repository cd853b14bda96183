/*
 * Converts XNA SpriteFonts into engine texture-font assets, one TextureFontSize per point size,
 * grouped into a TextureFontContainer. For each size the SpriteFont is loaded, and its atlas
 * pixels are copied into a new engine texture with point filtering and clamped addressing. Its
 * glyph metrics and character list are copied into engine types, and the SpriteFont is unloaded
 * before the size asset is registered. Initialize fetches the TextureFactory from the factory
 * system, so that factory must be obtainable there by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using R = Microsoft.Xna.Framework.Rectangle;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.AssetManagement
{
    public class TextureFontFactory : AssetFactoryBase
    {
        NativeAssetFactory nativeAssetFactory;
        TextureFactory textureFactory;
        IAssetCacheSystem assetCache;
        ISystemProvider systemProvider;

        public override string EmptyAssetName => "<NO-NAME TEXTURE FONT>";

        public override void Initialize(ISystemProvider systemProvider)
        {
            base.Initialize(systemProvider);

            this.systemProvider = systemProvider;
            nativeAssetFactory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<NativeAssetFactory>();
            textureFactory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<TextureFactory>();
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
        }

        /// <summary>
        /// From a size to sprite font dictionary, this will construct a texture font container that can use any and all textures to render
        /// </summary>
        public ObjectHandle<TextureFontContainer> ConstructTextureFontContainerFromSpriteFonts(Dictionary<int, string> sizeToSpriteFontNames)
        {
            // Sizes are added in the dictionary's key enumeration order. Each key is processed on
            // its own, so a font name shared by two sizes is loaded and unloaded twice.
            var textureFontSizes = new List<ObjectHandle<TextureFontSize>>();

            foreach (var size in sizeToSpriteFontNames.Keys)
            {
                textureFontSizes.Add(ConstructTextureFontSizeFromSpriteFont(size, sizeToSpriteFontNames[size]));
            }

            var textureFontContainer = new TextureFontContainer(textureFontSizes, systemProvider);
            return assetCache.RequestHandleForAsset(textureFontContainer);
        }

        private ObjectHandle<TextureFontSize> ConstructTextureFontSizeFromSpriteFont(int size, string spriteFontName)
        {
            SpriteFont spriteFont = nativeAssetFactory.Load<SpriteFont>(spriteFontName);
            // CreateTexture fills the new texture with white first; SetColor below replaces that
            // fill with the font's pixels.
            var fontTextureHandle = textureFactory.CreateTexture(spriteFont.Texture.Width, spriteFont.Texture.Height, new TextureSamplerKey(Microsoft.Xna.Framework.Graphics.TextureFilter.Point, Microsoft.Xna.Framework.Graphics.TextureAddressMode.Clamp));
            var fontTexture = fontTextureHandle.Ref;
            
            // The array is sized from the new texture, which was created with the font texture's
            // width and height, so GetData fills it exactly.
            var colorData = new Color[fontTexture.Width * fontTexture.Height];
            spriteFont.Texture.GetData<Color>(colorData);
            
            fontTexture.SetColor(colorData);

            Dictionary<char, SpriteFont.Glyph> glyphDict = spriteFont.GetGlyphs();
            Dictionary<char, TextureFontGlyph> textureFontGlyphDict = new Dictionary<char, TextureFontGlyph>();

            // Each glyph's metrics are copied field by field into a TextureFontGlyph under the
            // same character, so the values remain available after the SpriteFont is unloaded.
            foreach (var character in glyphDict.Keys)
            {
                textureFontGlyphDict.Add(character, new TextureFontGlyph()
                {
                    BoundsInTexture = glyphDict[character].BoundsInTexture,
                    Cropping = glyphDict[character].Cropping,
                    Character = glyphDict[character].Character,
                    LeftSideBearing = glyphDict[character].LeftSideBearing,
                    Width = glyphDict[character].Width,
                    RightSideBearing = glyphDict[character].RightSideBearing,
                    WidthIncludingBearings = glyphDict[character].WidthIncludingBearings
                });
            }
            
            List<char> characters = new List<char>(spriteFont.Characters.Count);
            foreach(var character in spriteFont.Characters)
            {
                characters.Add(character);
            }
            
            var textureFont = new TextureFontSize(fontTextureHandle, size, characters, spriteFont.LineSpacing, spriteFont.Spacing, spriteFont.DefaultCharacter, textureFontGlyphDict, systemProvider);

            // Unloading comes only after the texture pixels, glyphs, characters and spacing values
            // have all been read from the font.
            nativeAssetFactory.Unload(spriteFontName);
            return assetCache.RequestHandleForAsset(textureFont);
        }
    }
}
