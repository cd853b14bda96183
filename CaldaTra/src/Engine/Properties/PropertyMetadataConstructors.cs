/*
 * Builds typed PropertyMetadata objects from a runtime Type. A static table maps each supported
 * Type to a stateless constructor object that closes PropertyMetadata<T> at compile time.
 * Construct looks the Type up there first and, on a miss, closes PropertyMetadata<> with
 * MakeGenericType and invokes a constructor through reflection. Both paths hand the same eight
 * values to PropertyMetadata<T> in the same order, so a type gets metadata built from identical
 * inputs whichever path serves it. To add a type to the fast path, write a constructor class and
 * register one instance of it in the table.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

#endregion

namespace CaldaTra.Engine.Properties
{
    /// <summary>
    /// Stateless entry point: the only state is the shared cache table, and Construct only reads
    /// it, so calls do not depend on each other or on order.
    /// </summary>
    public static class PropertyMetadataConstructors
    {
        /// <summary>
        /// Keys are matched by exact Type equality, not assignability, so a subclass or an unlisted
        /// closed generic misses and goes through reflection. Each key must be unique, because a
        /// duplicate in this initializer makes Add throw during type initialization, and the first
        /// use of the class then throws TypeInitializationException. Nothing checks that a key and
        /// its constructor agree: registering typeof(int) with the float constructor would silently
        /// yield PropertyMetadata&lt;float&gt; for int properties. A key that maps to nothing
        /// useful still blocks the reflection path for that type.
        /// </summary>
        private static Dictionary<Type, IPropertyMetadataConstructor> cachedConstructors = new Dictionary<Type, IPropertyMetadataConstructor>
        {
           { typeof(Microsoft.Xna.Framework.Color), new ColorPropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Vector2), new Vector2PropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Vector3), new Vector3PropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Vector4), new Vector4PropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Matrix), new MatrixPropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Rectangle), new RectanglePropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Point), new PointPropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Plane), new PlanePropertyMetadataConstructor() },
           { typeof(float), new FloatPropertyMetadataConstructor() },
           { typeof(int), new IntPropertyMetadataConstructor() },
           { typeof(string), new StringPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle), new ObjectHandlePropertyMetadataConstructor() },
           { typeof(List<CaldaTra.Engine.Referencing.ObjectHandle>), new ListObjectHandlePropertyMetadataConstructor() },
           { typeof(List<CaldaTra.Engine.Binding.DataBinding>), new ListDataBindingPropertyMetadataConstructor() },
           { typeof(List<CaldaTra.Engine.Binding.SimpleEventBinding>), new ListSimpleEventBindingPropertyMetadataConstructor() },
           { typeof(bool), new BoolPropertyMetadataConstructor() },
           { typeof(object), new ObjectPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Properties.Animation.ITimeline), new ITimelinePropertyMetadataConstructor() },
           { typeof(CaldaTra.Structures.ObjectHandleWrapperList<CaldaTra.UI.UIControl>), new ObjectHandleWrapperListUIControlPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.UI.ScreenManager>), new ObjectHandleScreenManagerPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.EntityBase>), new ObjectHandleEntityBasePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.PrefabWrapper>), new ObjectHandlePrefabWrapperPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.Scene>), new ObjectHandleScenePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.CTransform>), new ObjectHandleCTransformPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.Shader>), new ObjectHandleShaderPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>), new ObjectHandleSpriteAnimationPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimationFrame>), new ObjectHandleSpriteAnimationFramePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimationCollection>), new ObjectHandleSpriteAnimationCollectionPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.SpriteAtlas>), new ObjectHandleSpriteAtlasPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.SpriteImage>), new ObjectHandleSpriteImagePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.CTileMapLayer>), new ObjectHandleCTileMapLayerPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.UI.UIRendering.SkinLayoutElement>), new ObjectHandleSkinLayoutElementPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.STexture>), new ObjectHandleSTexturePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.UI.FocusManager>), new ObjectHandleFocusManagerPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.UI.UIRendering.UITheme>), new ObjectHandleUIThemePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.UI.UIScreen>), new ObjectHandleUIScreenPropertyMetadataConstructor() },
           { typeof(List<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.CUIManager>>), new ListObjectHandleCUIManagerPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.VerticalAlignment), new VerticalAlignmentPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.HorizontalAlignment), new HorizontalAlignmentPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.PaddingMarginType), new PaddingMarginTypePropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.PositionType), new PositionTypePropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.DimensionType), new DimensionTypePropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Systems.ISystemProvider), new ISystemProviderPropertyMetadataConstructor() },
           { typeof(CaldaTra.Structures.ComponentList), new ComponentListPropertyMetadataConstructor() },
           { typeof(Microsoft.Xna.Framework.Quaternion), new QuaternionPropertyMetadataConstructor() },
           { typeof(CaldaTra.Graphics.DrawCommandBase.BlendState), new DrawCommandBaseBlendStatePropertyMetadataConstructor() },
           { typeof(CaldaTra.Graphics.DrawCommandBase.DepthBuffer), new DrawCommandBaseDepthBufferPropertyMetadataConstructor() },
           { typeof(CaldaTra.Engine.Physics.ColliderDataRectangle), new ColliderDataRectanglePropertyMetadataConstructor() },
           { typeof(System.Collections.IEnumerable), new IEnumerablePropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.Widgets.AspectRatioFillOptions), new AspectRatioFillOptionsPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.Widgets.Containers.StackPanelDirection), new StackPanelDirectionPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.IUITemplateSelector), new IUITemplateSelectorPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.RenderTransform), new RenderTransformPropertyMetadataConstructor() },
           { typeof(CaldaTra.UI.RenderTransformSizingTypes), new RenderTransformSizingTypesPropertyMetadataConstructor() },
           { typeof(Dictionary<string, string>), new DictionarystringstringPropertyMetadataConstructor() },
           { typeof(List<ulong>), new ListUInt64PropertyMetadataConstructor() },
           { typeof(HashSet<string>), new HashSetstringPropertyMetadataConstructor() },
           { typeof(List<CaldaTra.Engine.Entities.PrefabPropertyModification>), new ListPrefabPropertyModificationPropertyMetadataConstructor() },
           { typeof(Dictionary<Microsoft.Xna.Framework.Point, CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.CTileMapTile>>), new DictionaryPointObjectHandleCTileMapTilePropertyMetadataConstructor() }
        };

        /// <summary>
        /// Constructs the correct type of PropertyMetadata based on the given Type.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="propertyId"></param>
        /// <param name="isSerialized"></param>
        /// <param name="inheritancePropertyName"></param>
        /// <param name="isTransient"></param>
        /// <param name="analytics"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static PropertyMetadata Construct(Type type, string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            // Filled by TryGetValue; it is left null when the type has no cached entry.
            IPropertyMetadataConstructor constructor;

            // If this type has a constructor cached just use that.
            if (cachedConstructors.TryGetValue(type, out constructor))
            {
                // Example: Construct(typeof(int), "Width", ...) finds
                // IntPropertyMetadataConstructor and returns a PropertyMetadata<int> without any
                // reflection. A null type never reaches this point, because TryGetValue throws
                // ArgumentNullException for a null key.
                return constructor.Construct(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue, analytics);
            }

            // Otherwise use the generic type constructor and reflection
            // to build an instance.
            Type genericType = typeof(PropertyMetadata<>).MakeGenericType(type);
            // Example of a miss: typeof(double) has no key, so this closes
            // PropertyMetadata<double>. DeclaredConstructors lists the constructors declared on
            // that closed type whatever their visibility, and ToList copies them so they can be
            // indexed. If T breaks a constraint on PropertyMetadata<T>, MakeGenericType throws
            // ArgumentException before this line.
            List<ConstructorInfo> constructors = genericType.GetTypeInfo().DeclaredConstructors.ToList();
            // Stays null if the list below is empty; the Invoke call then throws
            // NullReferenceException.
            ConstructorInfo constructorToUse = null;

            // The loop never compares parameter lists. It ends on its first pass, so the result is
            // whichever constructor reflection lists first.
            for (int i = 0; i < constructors.Count; i++)
            {
                ConstructorInfo temp = constructors[i];
                // Assigned before the break, so an element is recorded only when at least one
                // exists.
                constructorToUse = temp;
                break;
            }

            // The eight values are in the same order the cached constructors pass to
            // PropertyMetadata<T>. Invoke throws TargetParameterCountException when the chosen
            // constructor takes a different number of parameters, and ArgumentException when a
            // value cannot be converted to its parameter type. An exception thrown inside the
            // constructor arrives wrapped in TargetInvocationException. The cast holds because
            // every closed PropertyMetadata<T> is used as a PropertyMetadata, which the cached
            // classes' return statements also rely on.
            return (PropertyMetadata)constructorToUse.Invoke(new object[] { name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue });
        }
    }

    /// <summary>
    /// Each class from here on is a stateless IPropertyMetadataConstructor that closes
    /// PropertyMetadata&lt;T&gt; at compile time. A single shared instance of it lives in the cache
    /// table. This class serves the Color key.
    /// </summary>
    public class ColorPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            // Passes the caller's values straight through, with defaultValue still typed as
            // object, in the order the reflection fallback's argument array uses.
            return new PropertyMetadata<Microsoft.Xna.Framework.Color>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Vector2, Vector3 and Vector4 are distinct Types, so each needs its own table entry and
    /// class; this class serves Vector2 only.
    /// </summary>
    public class Vector2PropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Vector2>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves the Vector3 key; a Vector2 or Vector4 property never reaches this class.
    /// </summary>
    public class Vector3PropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Vector3>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves the Vector4 key, the last of the three vector entries.
    /// </summary>
    public class Vector4PropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Vector4>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves the Matrix key, so Matrix properties skip MakeGenericType and constructor lookup.
    /// </summary>
    public class MatrixPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Matrix>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves Microsoft.Xna.Framework.Rectangle only. ColliderDataRectangle is a separate Type with
    /// its own entry in the table.
    /// </summary>
    public class RectanglePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Rectangle>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves the Point key alone. The dictionary keyed by Point is matched by its own closed
    /// Dictionary type, not by this class.
    /// </summary>
    public class PointPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Point>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves the Plane key for the XNA Plane struct.
    /// </summary>
    public class PlanePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<Microsoft.Xna.Framework.Plane>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Matches only System.Single. A double property finds no key and takes the reflection path,
    /// even though the two numeric types convert to each other.
    /// </summary>
    public class FloatPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            // Because the key is exactly float, this builds PropertyMetadata<float> and never
            // PropertyMetadata<double>.
            return new PropertyMetadata<float>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Matches only System.Int32; long, short, uint and other integer types miss the table and are
    /// built through reflection.
    /// </summary>
    public class IntPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<int>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Matches properties declared as string. HashSet&lt;string&gt; and Dictionary&lt;string,
    /// string&gt; are different Types with their own entries.
    /// </summary>
    public class StringPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<string>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves only the non-generic ObjectHandle. Every closed ObjectHandle&lt;T&gt; is a distinct
    /// Type, so each generic handle below needs its own entry, and an unlisted one falls back to
    /// reflection.
    /// </summary>
    public class ObjectHandlePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Matches List&lt;ObjectHandle&gt; exactly. List&lt;ObjectHandle&lt;CUIManager&gt;&gt; is a
    /// separate key, and a list of any other closed handle misses the table.
    /// </summary>
    public class ListObjectHandlePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<List<CaldaTra.Engine.Referencing.ObjectHandle>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves List&lt;DataBinding&gt;; an array or another collection of DataBinding is a different
    /// Type and is not matched here.
    /// </summary>
    public class ListDataBindingPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<List<CaldaTra.Engine.Binding.DataBinding>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves List&lt;SimpleEventBinding&gt;, kept apart from the DataBinding list because the two
    /// closed List types differ.
    /// </summary>
    public class ListSimpleEventBindingPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<List<CaldaTra.Engine.Binding.SimpleEventBinding>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves the bool key, so bool properties get PropertyMetadata&lt;bool&gt; directly.
    /// </summary>
    public class BoolPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<bool>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// The object key is not a catch-all. Because lookups use exact equality, it matches only
    /// properties declared as object, and every other unlisted type still goes through reflection.
    /// </summary>
    public class ObjectPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<object>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Keyed by the ITimeline interface, so it matches properties declared with that interface. A
    /// property declared as a concrete timeline class misses this entry.
    /// </summary>
    public class ITimelinePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Properties.Animation.ITimeline>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandleWrapperList&lt;UIControl&gt;; a wrapper list over another element type is
    /// a different closed Type.
    /// </summary>
    public class ObjectHandleWrapperListUIControlPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Structures.ObjectHandleWrapperList<CaldaTra.UI.UIControl>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;ScreenManager&gt;, one of the closed handle types that the
    /// non-generic ObjectHandle entry cannot match.
    /// </summary>
    public class ObjectHandleScreenManagerPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.UI.ScreenManager>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;EntityBase&gt; exactly. A handle closed over a subclass of EntityBase
    /// is a different Type and falls back to reflection.
    /// </summary>
    public class ObjectHandleEntityBasePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.EntityBase>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;PrefabWrapper&gt; for properties that hold a handle to that content
    /// type.
    /// </summary>
    public class ObjectHandlePrefabWrapperPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.PrefabWrapper>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;Scene&gt;; the handle's type argument must be exactly Scene for the
    /// lookup to hit.
    /// </summary>
    public class ObjectHandleScenePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.Scene>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;CTransform&gt;, which is registered separately from the EntityBase
    /// handle even if the two types are related.
    /// </summary>
    public class ObjectHandleCTransformPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.CTransform>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;Shader&gt; and returns metadata typed on that closed handle.
    /// </summary>
    public class ObjectHandleShaderPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.Shader>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;SpriteAnimation&gt;. The frame and collection handles below are
    /// distinct keys with their own classes.
    /// </summary>
    public class ObjectHandleSpriteAnimationPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;SpriteAnimationFrame&gt;; it is never chosen for a SpriteAnimation
    /// handle, because the lookup compares the full closed Type.
    /// </summary>
    public class ObjectHandleSpriteAnimationFramePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimationFrame>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;SpriteAnimationCollection&gt;, the third of the three
    /// sprite-animation handle entries.
    /// </summary>
    public class ObjectHandleSpriteAnimationCollectionPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimationCollection>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;SpriteAtlas&gt;; atlas and image handles are separate keys even
    /// though both are sprite content.
    /// </summary>
    public class ObjectHandleSpriteAtlasPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.SpriteAtlas>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;SpriteImage&gt; and builds PropertyMetadata on that exact closed
    /// handle type.
    /// </summary>
    public class ObjectHandleSpriteImagePropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.ContentTypes.SpriteImage>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }

    /// <summary>
    /// Serves ObjectHandle&lt;CTileMapLayer&gt;. It has the same shape as every class above: no
    /// fields, and one call that closes PropertyMetadata&lt;T&gt; over its key type.
    /// </summary>
    public class ObjectHandleCTileMapLayerPropertyMetadataConstructor : IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue, CaldaTra.Engine.Systems.IAnalyticsSystem analytics)
        {
            // Returns metadata typed on the layer handle, with the values passed in the same order
            // as the reflection fallback.
            return new PropertyMetadata<CaldaTra.Engine.Referencing.ObjectHandle<CaldaTra.Engine.Entities.CTileMapLayer>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
        }
    }
}
