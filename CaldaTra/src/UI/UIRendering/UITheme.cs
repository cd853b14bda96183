/*
 * Holds a UI theme: styles keyed by control style type and variant number, plus a list of
 * textures. UIControlStyle builds a property set copied from a blank UIControl. UIStyleTypes gives
 * the numeric style type ids and turns an id back into its constant's name for log messages.
 * UITheme.GetStyle falls back to variant 0 of the same type, or to variant 0 of UIControlType. For
 * serialization, the nested dictionary is flattened into a list of UIThemeStyleEntry atoms and
 * rebuilt through AddStyle, and a plain nested IDictionary is also accepted.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using CaldaTra.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProtoBuf;

namespace CaldaTra.UI.UIRendering {
    public class UIControlStyle : BaseObject {
        /// <summary>
        /// The system provider is passed to the base, which the UIControl built in
        /// InitializeProperties also uses.
        /// </summary>
        public UIControlStyle(ISystemProvider systemProvider) : base(systemProvider) { }

        /// <summary>
        /// Builds a throwaway UIControl and creates a property on this style for each of the
        /// control's properties, from that property's metadata, so a style carries the same
        /// property set a control has; base.InitializeProperties runs first.
        /// </summary>
        public override void InitializeProperties() {
            base.InitializeProperties();

            UIControl genericUIControl = new UIControl(systemProvider);
            foreach (var prop in genericUIControl.AllProperties) {
                CreateProperty(prop.BaseMetadata);
            }
        }
    }

    /// <summary>
    /// The ids are plain int constants, so themes and callers can pass them as keys without a cast;
    /// NameForStyleId finds their names by reflection.
    /// </summary>
    public static class UIStyleTypes {
        public const int UIControlType = 1;

        public const int TextBlock = 10;
        public const int Button = 11;
        public const int ImagePanel = 12;
        public const int SpriteImagePanel = 13;
        public const int UIWindow = 499;
        public const int UIWindow_TopBar = 500;
        public const int UIWindow_Container = 501;
        public const int UIWindow_TitleBarText = 502;
        public const int UIWindow_CloseButton = 503;
        public const int ProgressBar = 520;
        public const int ProgressBar_FillBar = 521;

        /// <summary>
        /// Built lazily on the first NameForStyleId call and kept for the rest of the process.
        /// </summary>
        static Dictionary<int, string> idToNameMap;
        /// <summary>
        /// Picks up only compile-time constants (IsLiteral and not IsInitOnly); the idToNameMap
        /// field itself is neither and is skipped. Dictionary.Add throws if two constants ever
        /// share a value, so every id must stay unique.
        /// </summary>
        static void populateIdToNameMap() {
            idToNameMap = new Dictionary<int, string>(); 

            Type type = typeof(UIStyleTypes);
            FieldInfo[] fields = type.GetTypeInfo().DeclaredFields.ToArray();

            foreach (var fieldInfo in fields) {
                if (fieldInfo.IsLiteral && !fieldInfo.IsInitOnly) {
                    idToNameMap.Add((int)fieldInfo.GetValue(null), fieldInfo.Name);
                }
            }
        }

        /// <summary>
        /// Example: 11 returns "Button", 502 returns "UIWindow_TitleBarText", and an id with no
        /// constant, such as 7, returns "UNKNOWN". It is used only to make log messages readable.
        /// </summary>
        public static string NameForStyleId(int id) {
            if (idToNameMap == null) {
                populateIdToNameMap();
            }

            string result;
            bool found = idToNameMap.TryGetValue(id, out result);
            if (found) {
                return result;
            }
            return "UNKNOWN";
        }
    }

    [ProtoContract]
    public class UITheme : ISerializableReferenceAsset, ISerializableAtom, ISerializableCallbacks {
        /// <summary>
        /// Outer key is a UIStyleTypes id, inner key is the variant number. GetStyle expects
        /// variant 0 under UIControlType to be present as the last fallback.
        /// </summary>
        Dictionary<int, Dictionary<int, ObjectHandle<UIControlStyle>>> stylesByType;

        /// <summary>
        /// Filled by AddTexture and by deserialization; style lookup never reads it.
        /// </summary>
        public List<ObjectHandle<TextureRegion>> Textures { get; set; }

        //================================================
        //ISerializableReferenceAsset
        //================================================
        public ulong SerializedAssetId { get; set; }

        ILogSystem Log;
        ISystemProvider systemProvider;

        public ISystemProvider OriginSystemProvider { get { return systemProvider; } }

        /// <summary>
        /// Used by deserialization: Textures, stylesByType, Log and systemProvider stay null until
        /// ReconstructFromAtoms and OnAfterDeserialize have run.
        /// </summary>
        public UITheme() {
        }

        public UITheme(ISystemProvider systemProvider) {
            this.Log = systemProvider.GetSystem<ILogSystem>();
            this.systemProvider = systemProvider;

            Textures = new List<ObjectHandle<TextureRegion>>();
            stylesByType = new Dictionary<int, Dictionary<int, ObjectHandle<UIControlStyle>>>();
        }

        public void AddTexture(ObjectHandle<TextureRegion> texture) {
            Textures.Add(texture);
        }

        /// <summary>
        /// Creates the inner dictionary for a new style type on demand. Adding the same type and
        /// variant again replaces the earlier handle instead of throwing.
        /// </summary>
        public void AddStyle(int styleType, int variantNumber, ObjectHandle<UIControlStyle> style) {            
            Dictionary<int, ObjectHandle<UIControlStyle>> variantDict;
            bool foundVariant = stylesByType.TryGetValue(styleType, out variantDict);
            if (!foundVariant) {
                variantDict = new Dictionary<int, ObjectHandle<UIControlStyle>>();                
                stylesByType.Add(styleType, variantDict);
            }

            variantDict[variantNumber] = style;
        }

        /// <summary>
        /// Example with Button (11) holding variants 0 and 1: GetStyle(11, 1) returns variant 1,
        /// and GetStyle(11, 5) logs a warning and returns Button variant 0. If Button held only
        /// variant 1, the same call would return UIControlType variant 0. If no Button styles exist
        /// at all, it returns UIControlType variant 0 whatever variant was asked for.
        /// </summary>
        public ObjectHandle<UIControlStyle> GetStyle(int styleType, int variantNumber) {
            Dictionary<int, ObjectHandle<UIControlStyle>> variantDict;
            bool foundStyle = stylesByType.TryGetValue(styleType, out variantDict);

            if (!foundStyle) {
                string name = UIStyleTypes.NameForStyleId(styleType);
                Log.LogSuperVerboseSource("No style found for type {0} with name {1}, returning default", "UI", styleType, name);
                // Indexers are used instead of TryGetValue here, so a theme with no variant 0
                // under UIControlType throws KeyNotFoundException.
                variantDict = stylesByType[UIStyleTypes.UIControlType];
                return variantDict[0];
            } else {
                ObjectHandle<UIControlStyle> controlStyle;
                bool hasVariant = variantDict.TryGetValue(variantNumber, out controlStyle);
                if (!hasVariant) {
                    string styleName = UIStyleTypes.NameForStyleId(styleType);
                    Log.LogWarningSource("Variant {0} not found for type {1} with name {2}, returning variant 0 for that type", "UI", variantNumber, styleType, styleName);
                    //We don't break up variant types on a per-control type basis, so if we have no styles for this specific type
                    //we should check to make sure we have the base type represented at all before falling back.
                    if (!variantDict.ContainsKey(0)) {
                        variantDict = stylesByType[UIStyleTypes.UIControlType];
                    }
                    return variantDict[0];
                } else {
                    return controlStyle;
                }
            }
        }
        
        //Serialization
        public void RetrieveSerializableAtoms(List<object> traceResult) {
            traceResult.Add(Textures);
            traceResult.Add(CreateStyleEntries());
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren) {
            // Must equal the number of atoms RetrieveSerializableAtoms adds.
            totalChildren = 2;            
            Textures = (List<ObjectHandle<TextureRegion>>)thisNode.ValueAtOffset(currentIndex + 1);
            // Built fresh so that AddStyle can refill it from either serialized shape.
            stylesByType = new Dictionary<int, Dictionary<int, ObjectHandle<UIControlStyle>>>();

            object serializedStyles = thisNode.ValueAtOffset(currentIndex + 2);
            // A List<UIThemeStyleEntry> is replayed through AddStyle; any other value goes to
            // ReconstructLegacyStyles, which throws unless it is a nested IDictionary.
            if (serializedStyles is List<UIThemeStyleEntry> styleEntries) {
                foreach (UIThemeStyleEntry styleEntry in styleEntries) {
                    AddStyle(styleEntry.StyleType, styleEntry.VariantNumber, styleEntry.StyleHandle);
                }
            }else {
                ReconstructLegacyStyles(serializedStyles);
            }
        }

        /// <summary>
        /// Flattens the nested dictionary, e.g. {11: {0: a, 1: b}} becomes entries (11, 0, a) and
        /// (11, 1, b).
        /// </summary>
        private List<UIThemeStyleEntry> CreateStyleEntries() {
            List<UIThemeStyleEntry> styleEntries = new List<UIThemeStyleEntry>();
            foreach (var styleEntry in stylesByType) {
                foreach (var variantEntry in styleEntry.Value) {
                    styleEntries.Add(new UIThemeStyleEntry(styleEntry.Key, variantEntry.Key, variantEntry.Value));
                }
            }

            return styleEntries;
        }

        /// <summary>
        /// Goes through the non-generic IDictionary so that any key and value types can be read.
        /// Convert.ToInt32 accepts keys boxed as any numeric type. A null input throws
        /// ArgumentNullException, and a non-dictionary at either level throws InvalidCastException.
        /// </summary>
        private void ReconstructLegacyStyles(object serializedStyles) {
            ArgumentNullException.ThrowIfNull(serializedStyles, nameof(serializedStyles));
            IDictionary styleContainer = serializedStyles as IDictionary;
            if (styleContainer == null) {
                throw new InvalidCastException($"Unsupported serialized UITheme style container type '{serializedStyles.GetType()}'.");
            }

            foreach (DictionaryEntry outerEntry in styleContainer) {
                int styleType = Convert.ToInt32(outerEntry.Key);
                IDictionary variantContainer = outerEntry.Value as IDictionary;
                if (variantContainer == null) {
                    throw new InvalidCastException($"Unsupported variant container type '{outerEntry.Value?.GetType()}'.");
                }

                foreach (DictionaryEntry innerEntry in variantContainer) {
                    int variantNumber = Convert.ToInt32(innerEntry.Key);
                    // A value that is not an ObjectHandle<UIControlStyle> throws
                    // InvalidCastException here. A null value passes the cast and is stored as
                    // null.
                    AddStyle(styleType, variantNumber, (ObjectHandle<UIControlStyle>)innerEntry.Value);
                }
            }
        }

        //ISerializableCallbacks
        public void OnBeforeSerialize(StraySerializationContext context) {
        }

        /// <summary>
        /// Restores the logger and provider that the parameterless constructor left null; GetStyle
        /// logs on every fallback, so it needs Log.
        /// </summary>
        public void OnAfterDeserialize(StraySerializationContext context) {
            Log = context.SystemProvider.GetSystem<ILogSystem>();
            systemProvider = context.SystemProvider;
        }

        //ISerializableReferenceAsset
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload) {
            throw new NotImplementedException();
        }

        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned) {
            throw new NotImplementedException();
        }

        public void HandleAssetUnloaded() {
            throw new NotImplementedException();
        }
    }

    [ProtoContract]
    internal class UIThemeStyleEntry : ISerializableAtom {
        public int StyleType { get; private set; }
        public int VariantNumber { get; private set; }
        public ObjectHandle<UIControlStyle> StyleHandle { get; private set; }

        public UIThemeStyleEntry() {
        }

        public UIThemeStyleEntry(int styleType, int variantNumber, ObjectHandle<UIControlStyle> styleHandle) {
            StyleType = styleType;
            VariantNumber = variantNumber;
            StyleHandle = styleHandle;
        }

        /// <summary>
        /// Writes three atoms in a fixed order that ReconstructFromAtoms reads back by position.
        /// </summary>
        public void RetrieveSerializableAtoms(List<object> traceResult) {
            traceResult.Add(StyleType);
            traceResult.Add(VariantNumber);
            traceResult.Add(StyleHandle);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren) {
            // Must match the three atoms written above.
            totalChildren = 3;
            object[] values = thisNode.ValuesAtOffsets(3);
            // These are unboxing casts, so each value must come back as a boxed int; another
            // numeric type would throw InvalidCastException.
            StyleType = (int)values[0];
            VariantNumber = (int)values[1];
            StyleHandle = (ObjectHandle<UIControlStyle>)values[2];
        }
    }
}
