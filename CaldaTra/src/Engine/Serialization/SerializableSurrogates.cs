/*
 * Surrogates that turn textures, bitmap fonts, System.Type values and the type manifest into
 * protobuf-readable shapes, each able to rebuild its source through the serialization context. A
 * texture becomes RGBA bytes passed through a repeated-color encoder whose id is stored next to
 * the data. A font size splits its glyph dictionary into parallel lists indexed together. Types
 * are reduced to integer ids from the context's type resolver, and the manifest's type maps become
 * paired id and type lists. Members holding handles or non-protobuf lists are exchanged as atoms,
 * in the fixed order in which RetrieveSerializableAtoms lists them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ProtoBuf;

using System;
using System.Collections.Generic;

using CaldaTra.Engine.ContentTypes;

using CaldaTra.Engine.Systems;

using CaldaTra.Engine.Referencing;

using CaldaTra.ExtensionMethods;

using CaldaTra.Engine.Serialization.Encoding;
using CaldaTra.Graphics;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SurrogateSTexture : ISerializableTransformTarget<STexture>
    {
        [ProtoMember(1)]
        public int Width { get; set; }
        [ProtoMember(2)]
        public int Height { get; set; }
        [ProtoMember(3)]
        public byte[] EncodedColors { get; set; }
        [ProtoMember(4)]
        public TextureFilter Filter { get; set; }
        [ProtoMember(5)]
        public TextureAddressMode AddressU { get; set; }
        [ProtoMember(6)]
        public TextureAddressMode AddressV { get; set; }
        [ProtoMember(7)]
        public TextureAddressMode AddressW { get; set; }
        [ProtoMember(8)]
        public string Name { get; set; }
        /// <summary>
        /// Names which byte codec produced EncodedColors; ReconstructSourceTyped only decodes when
        /// this is 1.
        /// </summary>
        [ProtoMember(9)]
        public int EncodingMethod { get; set; }

        public SurrogateSTexture()
        {

        }

        public SurrogateSTexture(STexture texture, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(texture, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((STexture)source, serializationContext);
        }

        public void PopulateWithSourceTyped(STexture source, StraySerializationContext serializationContext)
        {
            Name = source.Name;

            Width = source.Width;
            Height = source.Height;

            // Four bytes per pixel in R, G, B, A order; a 2x3 texture gives 24 bytes, and pixel i
            // starts at byte i*4.
            byte[] colorBytes = new byte[Width * Height * 4];

            Color[] colors = source.GetColorArrayReference();

            // The color array must hold exactly Width*Height entries; a longer array would write
            // past colorBytes.
            for (int i = 0; i < colors.Length; ++i)
            {
                colorBytes[i * 4 + 0] = colors[i].R;
                colorBytes[i * 4 + 1] = colors[i].G;
                colorBytes[i * 4 + 2] = colors[i].B;
                colorBytes[i * 4 + 3] = colors[i].A;
            }

            // Method 1 is the only encoding written, and the value is stored so a reader knows
            // which decoder to apply.
            EncodingMethod = 1;

            if(EncodingMethod == 1)
            {
                EncodedColors = STextureEncodingSimpleRepeatedColors.EncodeColorArray(colorBytes);
            }

            Filter = source.Filter;
            AddressU = source.AddressU;
            AddressV = source.AddressV;
            AddressW = source.AddressW;

        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public STexture ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            Color[] newColors = new Color[Width * Height];

            byte[] byteArray = null;

            // Only method 1 is decoded; both loops below need byteArray to be set.
            if (EncodingMethod == 1)
            {
                byteArray = STextureEncodingSimpleRepeatedColors.DecodeColorArray(EncodedColors);
            }

            int xOn = 0;

            // Each group of four bytes becomes one Color; for example bytes 8 to 11 fill pixel 2.
            for (int i = 0; i < byteArray.Length; i += 4)
            {
                Color newColor = new Color(byteArray[i], byteArray[i + 1], byteArray[i + 2], byteArray[i + 3]);

                newColors[xOn] = newColor;
                xOn++;
            }

            // Fills every pixel by index from the same byte offsets, so the decoded array must
            // hold at least Width*Height*4 bytes.
            for (int i = 0; i < newColors.Length; ++i)
            {
                newColors[i] = new Color(byteArray[i * 4 + 0], byteArray[i * 4 + 1], byteArray[i * 4 + 2], byteArray[i * 4 + 3]);
            }

            return new STexture(Name, Width, Height, newColors, new(Filter, AddressU, AddressV, AddressW),
                serializationContext.SystemProvider, false);
        }
    }

    /// <summary>
    /// Has no protobuf members of its own; its only content, the list of font-size handles, is
    /// passed as a single atom.
    /// </summary>
    [ProtoContract]
    public class SurrogateTextureFontContainer : ISerializableTransformTarget<TextureFontContainer>, ISerializableAtom
    {
        private List<ObjectHandle<TextureFontSize>> textureFontSizes; 

        public SurrogateTextureFontContainer()
        {

        }

        public SurrogateTextureFontContainer(TextureFontContainer source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(source, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((TextureFontContainer)source, serializationContext);
        }

        public void PopulateWithSourceTyped(TextureFontContainer source, StraySerializationContext serializationContext)
        {
            textureFontSizes = new();

            // Only the handles are kept, not the size keys of FontsBySize, so the rebuilt
            // container gets just the list.
            textureFontSizes.AddRange(source.FontsBySize.Values);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public TextureFontContainer ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new TextureFontContainer(textureFontSizes, serializationContext.SystemProvider);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;

            // Reads the atom one position past currentIndex, the single entry that
            // RetrieveSerializableAtoms added.
            textureFontSizes = (List<ObjectHandle<TextureFontSize>>)thisNode.ValueAtOffset(currentIndex + 1);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(textureFontSizes);
        }
    }

    [ProtoContract]
    public class SurrogateTextureFontSize : ISerializableTransformTarget<TextureFontSize>, ISerializableAtom
    {
        /// <summary>
        /// The texture handle, GlyphBounds, Cropping and Kerning carry no ProtoMember and reach the
        /// rebuilt object only through the atom methods.
        /// </summary>
        private ObjectHandle<STexture> TextureHandle { get; set; }

        [ProtoMember(1)]
        public int FontSize { get; set; }

        public List<Rectangle> GlyphBounds { get; set; }
        public List<Rectangle> Cropping { get; set; }
        [ProtoMember(4)]
        public List<char> Characters { get; set; }
        [ProtoMember(5)]
        public int LineSpacing { get; set; }
        [ProtoMember(6)]
        public float Spacing { get; set; }
        public List<Vector3>? Kerning { get; set; }
        [ProtoMember(8)]
        public char? DefaultCharacter { get; set; }

        public SurrogateTextureFontSize()
        {

        }

        public SurrogateTextureFontSize(TextureFontSize source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(source, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((TextureFontSize)source, serializationContext);
        }

        public void PopulateWithSourceTyped(TextureFontSize source, StraySerializationContext serializationContext)
        {
            TextureHandle = source.FontTexture;
            FontSize = source.FontSize;
            LineSpacing = source.LineSpacing;
            Spacing = source.Spacing;
            DefaultCharacter = source.DefaultCharacter;

            GlyphBounds = new();
            Cropping = new();
            Characters = new();
            Kerning = new();

            // Unpacks the glyph dictionary into parallel lists, where index i in GlyphBounds,
            // Cropping, Characters and Kerning describes the same glyph.
            Dictionary<char, TextureFontGlyph> glyphs = source.GetGlyphs();

            foreach(char c in glyphs.Keys)
            {
                TextureFontGlyph glyph = glyphs[c];

                GlyphBounds.Add(glyph.BoundsInTexture);
                Cropping.Add(glyph.Cropping);
                Characters.Add(glyph.Character);
                // Kerning packs three numbers per glyph into a Vector3: X is the left side
                // bearing, Y the width and Z the right side bearing. For example, bearings 1 and 2
                // around width 7 give (1, 7, 2).
                Kerning.Add(new(glyph.LeftSideBearing, glyph.Width, glyph.RightSideBearing));
            }
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public TextureFontSize ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return new TextureFontSize(TextureHandle, FontSize, GlyphBounds, Cropping, Characters, LineSpacing, Spacing, Kerning, DefaultCharacter,
                serializationContext.SystemProvider);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The order handle, bounds, cropping, kerning matches offsets 1 to 4 read in
            // ReconstructFromAtoms.
            traceResult.Add(TextureHandle);
            traceResult.Add(GlyphBounds);
            traceResult.Add(Cropping);
            traceResult.Add(Kerning);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 4;

            // Offsets count from currentIndex, so this surrogate's four atoms must directly follow
            // its own position.
            TextureHandle = (ObjectHandle<STexture>)thisNode.ValueAtOffset(currentIndex + 1);
            GlyphBounds = (List<Rectangle>)thisNode.ValueAtOffset(currentIndex + 2);
            Cropping = (List<Rectangle>)thisNode.ValueAtOffset(currentIndex + 3);
            Kerning = (List<Vector3>)thisNode.ValueAtOffset(currentIndex + 4);
        }
    }

    /// <summary>
    /// Stores a System.Type as one integer; the id only means something to a TypeResolverToUse with
    /// the same type-to-id mapping on both ends.
    /// </summary>
    [ProtoContract]
    public class SurrogateTypeFast : ISerializableTransformTarget<Type>
    {
        [ProtoMember(1)]
        public int TypeID { get; set; }

        public SurrogateTypeFast()
        {

        }

        public SurrogateTypeFast(Type toSerialize, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(toSerialize, serializationContext);
        }

        public void PopulateWithSourceTyped(Type source, StraySerializationContext serializationContext)
        {
            TypeID = serializationContext.TypeResolverToUse.RetrieveIdByType(source);
        }

        public Type ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            return serializationContext.TypeResolverToUse.RetrieveTypeById(TypeID);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((Type)source, serializationContext);
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }
    }

    /// <summary>
    /// Mirrors the manifest's six type maps and its next-id counter as protobuf members.
    /// </summary>
    [ProtoContract]
    public class SurrogateTypeManifest : ISerializableTransformTarget<TypeManifest>
    {
        [ProtoMember(1)]
        public SerializableWeirdStupidDictionary PredefinedTypesByTypeSerializable;
        [ProtoMember(2)]
        public SerializableWeirdStupidDictionary PredefinedTypesByIDSerializable;
        [ProtoMember(3)]
        public SerializableWeirdStupidDictionary AdditionalTypesByTypeSerializable;
        [ProtoMember(4)]
        public SerializableWeirdStupidDictionary AdditionalTypesByIDSerializable;
        [ProtoMember(5)]
        public SerializableWeirdStupidDictionary PredefinedSurrogatesSerializable;
        [ProtoMember(6)]
        public SerializableWeirdStupidDictionary AdditionalSurrogatesSerializable;
        [ProtoMember(7)]
        public int NextTypeIdSerializable;

        public SurrogateTypeManifest()
        {

        }

        public SurrogateTypeManifest(TypeManifest toSerialize, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(toSerialize, serializationContext);
        }

        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((TypeManifest)source, serializationContext);
        }

        public void PopulateWithSourceTyped(TypeManifest source, StraySerializationContext serializationContext)
        {
            // Pulls out the manifest's internal maps and counter; each map is then flattened into
            // paired lists.
            source.GetSerializableRequirements(out var predefinedTypesByType, out var predefinedTypesByID, out var additionalTypesByType,
                out var additionalTypesByID, out var predefinedSurrogates, out var additionalSurrogates, out var nextid);

            PredefinedTypesByTypeSerializable = new(predefinedTypesByType, serializationContext);
            PredefinedTypesByIDSerializable = new(predefinedTypesByID, serializationContext);
            AdditionalTypesByTypeSerializable = new(additionalTypesByType, serializationContext);
            AdditionalTypesByIDSerializable = new(additionalTypesByID, serializationContext);
            PredefinedSurrogatesSerializable = new(predefinedSurrogates, serializationContext);
            AdditionalSurrogatesSerializable = new(additionalSurrogates, serializationContext);
            NextTypeIdSerializable = nextid;
        }

        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public TypeManifest ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            // The by-type maps are read back with GetTypeIntDictionary and the by-id and surrogate
            // maps with GetIntTypeDictionary, matching the direction each was written in.
            return new TypeManifest(
                PredefinedTypesByTypeSerializable.GetTypeIntDictionary(serializationContext),
                PredefinedTypesByIDSerializable.GetIntTypeDictionary(serializationContext),
                AdditionalTypesByTypeSerializable.GetTypeIntDictionary(serializationContext),
                AdditionalTypesByIDSerializable.GetIntTypeDictionary(serializationContext),
                PredefinedSurrogatesSerializable.GetIntTypeDictionary(serializationContext),
                AdditionalSurrogatesSerializable.GetIntTypeDictionary(serializationContext),
                NextTypeIdSerializable
                );
        }

        private SurrogateIDictionary ConvertToSerializable(Dictionary<int, Type> toConvert, StraySerializationContext serializationContext)
        {
            Dictionary<int, SerializableType> dict = new();

            foreach (KeyValuePair<int, Type> pair in toConvert)
            {
                dict.Add(pair.Key, new(pair.Value, serializationContext));
            }

            return new(dict, serializationContext);
        }
        private SurrogateIDictionary ConvertToSerializable(Dictionary<Type, int> toConvert, StraySerializationContext serializationContext)
        {
            Dictionary<SerializableType, int> dict = new();

            foreach (KeyValuePair<Type, int> pair in toConvert)
            {
                dict.Add(new(pair.Key, serializationContext), pair.Value);
            }

            return new(dict, serializationContext);
        }

        private Dictionary<int, Type> ConvertFromSerializableIntType(SurrogateIDictionary toConvert, StraySerializationContext serializationContext)
        {
            Dictionary<int, Type> dict = new();
            Dictionary<int, SerializableType> input = (Dictionary<int, SerializableType>)toConvert.ReconstructSourceTyped(serializationContext);

            foreach (KeyValuePair<int, SerializableType> pair in input)
            {
                dict.Add(pair.Key, pair.Value.ReconstructSourceTyped(serializationContext));
            }

            return dict;
        }
        private Dictionary<Type, int> ConvertFromSerializableTypeInt(SurrogateIDictionary toConvert, StraySerializationContext serializationContext)
        {
            Dictionary<Type, int> dict = new();
            Dictionary<SerializableType, int> input = (Dictionary<SerializableType, int>)toConvert.ReconstructSourceTyped(serializationContext);

            foreach (KeyValuePair<SerializableType, int> pair in input)
            {
                dict.Add(pair.Key.ReconstructSourceTyped(serializationContext), pair.Value);
            }

            return dict;
        }
    }

    /// <summary>
    /// Stores a map between ints and types as two parallel lists, IDS[i] paired with Types[i],
    /// whichever way the source map pointed.
    /// </summary>
    [ProtoContract]
    public class SerializableWeirdStupidDictionary
    {
        [ProtoMember(1)]
        public List<int> IDS { get; set; }
        [ProtoMember(2)]
        public List<SerializableType> Types { get; set; }
        /// <summary>
        /// Records the direction of the source map, 0 for int-to-type and 1 for type-to-int; the
        /// getters do not check it, so the caller must pick the matching one.
        /// </summary>
        [ProtoMember(3)]
        public int Type { get; set; }

        public SerializableWeirdStupidDictionary()
        {

        }

        public SerializableWeirdStupidDictionary(Dictionary<int, Type> dict, StraySerializationContext serializationContext)
        {
            Type = 0;

            IDS = new();
            Types = new();

            foreach(KeyValuePair<int, Type> pair in dict)
            {
                // The int key and the type value are appended together so that their list
                // positions stay aligned.
                IDS.Add(pair.Key);
                Types.Add(new(pair.Value, serializationContext));
            }
        }

        public SerializableWeirdStupidDictionary(Dictionary<Type, int> dict, StraySerializationContext serializationContext)
        {
            Type = 1;

            IDS = new();
            Types = new();

            foreach (KeyValuePair<Type, int> pair in dict)
            {
                // For a type-to-int map, the int value goes in IDS and the type key in Types,
                // keeping the same pairing as the other constructor.
                IDS.Add(pair.Value);
                Types.Add(new(pair.Key, serializationContext));
            }
        }

        public Dictionary<int, Type> GetIntTypeDictionary(StraySerializationContext serializationContext)
        {
            Dictionary<int, Type> ret = new();

            // IDS is null when nothing was read, for example an empty map after a protobuf round
            // trip; the result is then an empty dictionary.
            if (IDS is not null)
            {
                for (int i = 0; i < IDS.Count; ++i)
                {
                    // Duplicate ids make Dictionary.Add throw ArgumentException, and Types must be
                    // at least as long as IDS.
                    ret.Add(IDS[i], Types[i].ReconstructSourceTyped(serializationContext));
                }
            }

            return ret;
        }

        public Dictionary<Type, int> GetTypeIntDictionary(StraySerializationContext serializationContext)
        {
            Dictionary<Type, int> ret = new();

            if (IDS is not null)
            {
                for (int i = 0; i < IDS.Count; ++i)
                {
                    // Two entries that resolve to the same Type throw ArgumentException here.
                    ret.Add(Types[i].ReconstructSourceTyped(serializationContext), IDS[i]);
                }
            }

            return ret;
        }
    }
}
