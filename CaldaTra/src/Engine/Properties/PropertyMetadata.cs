/*
 * Describes one property of an object type and builds typed metadata from a Type known only at
 * runtime. The abstract PropertyMetadata holds the descriptive fields and a lazily cached hash,
 * which is recomputed after IsSerialized or DefaultValue is reassigned. PropertyMetadata<T> adds
 * typed access to the default, field-wise equality, a name-and-type Matches check and the factory
 * for Property<T> instances. CreateWorkaroundMetadata turns a runtime Type into the matching
 * PropertyMetadata<T>. It first tries a chain of exact type checks and otherwise uses reflection,
 * and it logs and rethrows any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.Properties
{
    /// <summary>
    /// Non-generic base so metadata with different T can be stored and compared side by side;
    /// subclasses supply the type-specific Matches, property construction and TypeOfProperty.
    /// </summary>
    public abstract class PropertyMetadata
    {
        private bool isSerialized;
        public string Name { get; private set; }
        public string Category { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// Reassigning marks the cached hash stale, because IsSerialized is one of the hashed
        /// fields and, unlike the fields with private setters, can change after construction.
        /// </summary>
        public bool IsSerialized
        {
            get { return this.isSerialized; }
            set
            {
                this.isSerialized = value;
                this.hashDirty = true;
            }
        }
        public long PropertyId { get; private set; }
        public string InheritancePropertyName { get; private set; }

        /// <summary>
        /// Stored as object so the base class can hold any T; PropertyMetadata&lt;T&gt; casts it
        /// back in DefaultValueTyped.
        /// </summary>
        private object defaultValue;

        public bool IsTransient { get; private set; }

        /// <summary>
        /// Only reassignment through this setter marks the hash stale; changing the contents of an
        /// object already stored here, such as adding to a list default, leaves CachedHash at its
        /// old value.
        /// </summary>
        public object DefaultValue
        {
            get { return this.defaultValue; }
            set
            {
                this.defaultValue = value;
                this.hashDirty = true;
            }
        }

        /// <summary>
        /// Decides whether another metadata describes a compatible property;
        /// PropertyMetadata&lt;T&gt; requires the same runtime type and Name.
        /// </summary>
        public abstract bool Matches(PropertyMetadata other);
        /// <summary>
        /// Creates the property instance for owner that this metadata describes.
        /// </summary>
        public abstract Property ConstructBaseProperty(BaseObject owner);
        public abstract Type TypeOfProperty();

        /// <summary>
        /// Field initializers run before the constructor body, which sets this to true again, so a
        /// new instance always computes its hash on first read.
        /// </summary>
        private bool hashDirty = false;
        private int cachedHash = 0;
        /// <summary>
        /// Recomputes only when a hashed field was reassigned since the last read, so repeated
        /// hashing of the same instance costs one flag check.
        /// </summary>
        public int CachedHash { get { if (this.hashDirty) { CalculateHash(); } return cachedHash; } }

        /// <summary>
        /// Takes every descriptive field at once; afterwards only IsSerialized and DefaultValue
        /// have public setters, so those two are the only ways the hash can change.
        /// </summary>
        public PropertyMetadata(string name, string category, string description,
            long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue)
        {
            this.Name = name;
            this.Category = category;
            this.Description = description;
            this.PropertyId = propertyId;
            this.IsSerialized = isSerialized;
            this.InheritancePropertyName = inheritancePropertyName;
            this.DefaultValue = defaultValue;
            this.IsTransient = isTransient;
            // IsSerialized and DefaultValue already set the flag through their setters; this keeps
            // the hash stale regardless of which assignments go through setters.
            this.hashDirty = true;
        }

        /// <summary>
        /// Combines the fields with the 17/23 multiply-and-add scheme, wrapping on overflow in the
        /// default unchecked context. Example: PropertyId 5 hashes to 5, so after the first step
        /// hash is 17 * 23 + 5 = 396, and each later field multiplies that by 23 before adding its
        /// own hash. String hash codes are not stable between process runs, so the result only has
        /// meaning inside one run.
        /// </summary>
        private void CalculateHash()
        {
            int hash = 17;
            hash = hash * 23 + PropertyId.GetHashCode();
            // Name, Category, Description and InheritancePropertyName have GetHashCode called on
            // them directly, so each must be non-null when the hash is first read; only
            // DefaultValue gets a null check.
            hash = hash * 23 + Name.GetHashCode();
            hash = hash * 23 + Category.GetHashCode();
            hash = hash * 23 + Description.GetHashCode();
            hash = hash * 23 + IsSerialized.GetHashCode();
            hash = hash * 23 + InheritancePropertyName.GetHashCode();
            hash = hash * 23 + IsTransient.GetHashCode();
            // A null default contributes 0; Equals here is the static object overload, so no
            // instance method is called on null.
            hash = hash * 23 + (Equals(DefaultValue, null) ? 0 : DefaultValue.GetHashCode());
            cachedHash = hash;
            hashDirty = false;
        }

        /// <summary>
        /// Maps a runtime Type to a new PropertyMetadata of that type, carrying the same eight
        /// arguments. Each branch calls the constructor that takes object defaultValue and casts it
        /// to T, so a default of the wrong type throws InvalidCastException and a null default for
        /// a value type throws NullReferenceException. Types not in the list go through reflection,
        /// and any exception is written to analytics.CrashLog and rethrown.
        /// </summary>
        public static PropertyMetadata CreateWorkaroundMetadata(Type typeOfGeneric, string name, string category,
                    string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient,
                    object defaultValue, IAnalyticsSystem analytics)
        {
            try
            {
                // Type.Equals compares exact types, so a subclass or interface implementation does
                // not match the entry for its base; the first matching line returns, and the order
                // only affects how many comparisons run.
                if (typeOfGeneric.Equals(typeof(Color))) return new PropertyMetadata<Color>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Vector2))) return new PropertyMetadata<Vector2>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Vector3))) return new PropertyMetadata<Vector3>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Vector4))) return new PropertyMetadata<Vector4>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Matrix))) return new PropertyMetadata<Matrix>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Rectangle))) return new PropertyMetadata<Rectangle>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Point))) return new PropertyMetadata<Point>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Plane))) return new PropertyMetadata<Plane>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(float))) return new PropertyMetadata<float>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient,  defaultValue);
                if (typeOfGeneric.Equals(typeof(string))) return new PropertyMetadata<string>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(int))) return new PropertyMetadata<int>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(ObjectHandle))) return new PropertyMetadata<ObjectHandle>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(List<ObjectHandle>))) return new PropertyMetadata<List<ObjectHandle>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(List<Binding.DataBinding>))) return new PropertyMetadata<List<Binding.DataBinding>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(List<Binding.SimpleEventBinding>))) return new PropertyMetadata<List<Binding.SimpleEventBinding>>(name, category, description, propertyId, isSerialized,
                inheritancePropertyName, isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(bool))) return new PropertyMetadata<bool>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);

                // Matches only typeof(object) itself, not every type, because the comparison is
                // exact.
                if (typeOfGeneric.Equals(typeof(Object))) return new PropertyMetadata<Object>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(Properties.Animation.ITimeline))) return new PropertyMetadata<Properties.Animation.ITimeline>(name, category, description, propertyId, isSerialized, inheritancePropertyName,
                isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(ObjectHandleWrapperList<UI.UIControl>))) return new PropertyMetadata<ObjectHandleWrapperList<UI.UIControl>>(name, category, description, propertyId, isSerialized,
                inheritancePropertyName, isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(ObjectHandle<ScreenManager>))) return new PropertyMetadata<ObjectHandle<ScreenManager>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<Engine.Entities.EntityBase>))) return new PropertyMetadata<ObjectHandle<Engine.Entities.EntityBase>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<ContentTypes.PrefabWrapper>))) return new PropertyMetadata<ObjectHandle<ContentTypes.PrefabWrapper>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<ContentTypes.Scene>))) return new PropertyMetadata<ObjectHandle<ContentTypes.Scene>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<Engine.Entities.CTransform>))) return new PropertyMetadata<ObjectHandle<Engine.Entities.CTransform>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<ContentTypes.Shader>))) return new PropertyMetadata<ObjectHandle<ContentTypes.Shader>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<Engine.Animation.SpriteAnimation>))) return new PropertyMetadata<ObjectHandle<Engine.Animation.SpriteAnimation>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<Engine.Animation.SpriteAnimationFrame>))) return new PropertyMetadata<ObjectHandle<Engine.Animation.SpriteAnimationFrame>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<Engine.Animation.SpriteAnimationCollection>))) return new PropertyMetadata<ObjectHandle<Engine.Animation.SpriteAnimationCollection>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<ContentTypes.SpriteAtlas>))) return new PropertyMetadata<ObjectHandle<ContentTypes.SpriteAtlas>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient,
                defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<ContentTypes.SpriteImage>))) return new PropertyMetadata<ObjectHandle<ContentTypes.SpriteImage>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient,
                defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<Engine.Entities.CTileMapLayer>))) return new PropertyMetadata<ObjectHandle<Engine.Entities.CTileMapLayer>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient,
                defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<SkinLayoutElement>))) return new PropertyMetadata<ObjectHandle<SkinLayoutElement>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient,
                defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<ContentTypes.STexture>))) return new PropertyMetadata<ObjectHandle<ContentTypes.STexture>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<FocusManager>))) return new PropertyMetadata<ObjectHandle<FocusManager>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<UITheme>))) return new PropertyMetadata<ObjectHandle<UITheme>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ObjectHandle<UI.UIScreen>))) return new PropertyMetadata<ObjectHandle<UI.UIScreen>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(List<ObjectHandle<Engine.Entities.CUIManager>>))) return new PropertyMetadata<List<ObjectHandle<Engine.Entities.CUIManager>>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);

                if (typeOfGeneric.Equals(typeof(VerticalAlignment))) return new PropertyMetadata<VerticalAlignment>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(HorizontalAlignment))) return new PropertyMetadata<HorizontalAlignment>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(PaddingMarginType))) return new PropertyMetadata<PaddingMarginType>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(PositionType))) return new PropertyMetadata<PositionType>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(DimensionType))) return new PropertyMetadata<DimensionType>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ISystemProvider))) return new PropertyMetadata<ISystemProvider>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(ComponentList))) return new PropertyMetadata<ComponentList>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Quaternion))) return new PropertyMetadata<Quaternion>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Graphics.DrawCommandBase.BlendState))) return new PropertyMetadata<Graphics.DrawCommandBase.BlendState>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Graphics.DrawCommandBase.DepthBuffer))) return new PropertyMetadata<Graphics.DrawCommandBase.DepthBuffer>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Physics.ColliderDataRectangle))) return new PropertyMetadata<Physics.ColliderDataRectangle>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                // Likewise matches only the IEnumerable interface type itself; a list or array
                // Type falls through to the reflection path unless it is listed above.
                if (typeOfGeneric.Equals(typeof(IEnumerable))) return new PropertyMetadata<IEnumerable>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(UI.Widgets.AspectRatioFillOptions))) return new PropertyMetadata<UI.Widgets.AspectRatioFillOptions>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(UI.Widgets.Containers.StackPanelDirection))) return new PropertyMetadata<UI.Widgets.Containers.StackPanelDirection>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(UI.IUITemplateSelector))) return new PropertyMetadata<IUITemplateSelector>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(UI.RenderTransform))) return new PropertyMetadata<RenderTransform>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(UI.RenderTransformSizingTypes))) return new PropertyMetadata<RenderTransformSizingTypes>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Dictionary<string, string>))) return new PropertyMetadata<Dictionary<string, string>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(List<ulong>))) return new PropertyMetadata<List<ulong>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(HashSet<string>))) return new PropertyMetadata<HashSet<string>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(List<Entities.PrefabPropertyModification>))) return new PropertyMetadata<List<Entities.PrefabPropertyModification>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);
                if (typeOfGeneric.Equals(typeof(Dictionary<Point, ObjectHandle<Entities.CTileMapTile>>))) return new PropertyMetadata<Dictionary<Point, ObjectHandle<Entities.CTileMapTile>>>(name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue);




                // All else failed so we set up this one off trickery.
                Type pType = typeof(PropertyMetadata<>).MakeGenericType(typeOfGeneric);
                // Reached for any type not listed above; PropertyMetadata<T> declares two
                // constructors, both taking eight parameters in the same order, so either can
                // receive the argument array below.
                List<ConstructorInfo> metaConstructorInfo = pType.GetTypeInfo().DeclaredConstructors.ToList();
                
                ConstructorInfo theConstructorInfo = null;
                {
                    int count = 0;
                    // The loop exits on its first pass, so it just takes the first entry of
                    // DeclaredConstructors; with an empty list the constructor stays null.
                    while (count < metaConstructorInfo.Count)
                    {
                        ConstructorInfo current = metaConstructorInfo[count];
                        theConstructorInfo = current;
                        break;
                    }
                }

                // If defaultValue does not fit the chosen constructor's last parameter, Invoke
                // throws ArgumentException; an exception thrown inside the constructor arrives
                // wrapped in TargetInvocationException. Both reach the catch below.
                return (PropertyMetadata)theConstructorInfo.Invoke(new object[] { name, category, description, propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue });

            }
            catch (Exception)
            {
                // Logs the requested type and the identifying fields before rethrowing;
                // defaultValue and the exception itself are not part of the message.
                analytics.CrashLog(string.Format("Reflexively creating PropertyMetadata Failed for type {0} name {1} category {2} description {3} propertyId {4}", typeOfGeneric, name, category, description, propertyId));
                // Rethrows the same exception object with its stack trace, so callers see, for
                // example, InvalidCastException from a listed branch or TargetInvocationException
                // from the reflection path.
                throw;
            }
        }
    }
    /// <summary>
    /// Descriptions of properties on a class.
    /// </summary>
    public class PropertyMetadata<T> : PropertyMetadata
    {
        /// <summary>
        /// The default value of the property.
        /// </summary>
        public T DefaultValueTyped
        {
            // Casts the stored object back; since the base DefaultValue setter accepts any object,
            // a value of another type stored there makes this throw InvalidCastException.
            get { return (T)DefaultValue; }
            // Boxes value types and goes through the base setter, so the cached hash is marked
            // stale.
            set { DefaultValue = value; }
        }

        /// <summary>
        /// Typed constructor: the value reaches the base class as object, boxed when T is a value
        /// type.
        /// </summary>
        public PropertyMetadata(string name, string category, string description,
            long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient,  T defaultValue) : base(name, category, description,
                                propertyId, isSerialized, inheritancePropertyName, isTransient, defaultValue)
        {
        }

        /// <summary>
        /// Used by CreateWorkaroundMetadata: casts defaultValue to T before chaining to the typed
        /// constructor, so a type mismatch surfaces at construction rather than at the first
        /// DefaultValueTyped read.
        /// </summary>
        public PropertyMetadata(string name, string category, string description,
            long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue) : this(name, category, description, propertyId,
                                isSerialized, inheritancePropertyName, isTransient, (T)defaultValue)
        {
        }

        /// <summary>
        /// The cached hash leaves T out, so PropertyMetadata&lt;int&gt; and
        /// PropertyMetadata&lt;float&gt; with identical fields share a hash, and Equals tells them
        /// apart. Reassigning IsSerialized or DefaultValue changes the hash, so neither should be
        /// reassigned while the instance is a key in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            return CachedHash;
        }

        /// <summary>
        /// Two instances count as equal when they have the same T and the same fields that the
        /// hash combines; a hash collision alone does not make them equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The as-cast yields null for other generic arguments and for objects that are not
            // this metadata type, so those compare unequal.
            PropertyMetadata<T> other = obj as PropertyMetadata<T>;
            // Static object.Equals with a null second argument returns false without calling any
            // override.
            if (!Equals(other, null))
            {
                // The hash comparison rejects most mismatches before the field-by-field checks;
                // defaults use object.Equals, so two distinct List instances with the same
                // contents count as different, since List does not override Equals.
                return GetHashCode().Equals(other.GetHashCode()) && PropertyId == other.PropertyId && Name == other.Name
                    && Category == other.Category && Description == other.Description && IsSerialized == other.IsSerialized
                    && InheritancePropertyName == other.InheritancePropertyName && IsTransient == other.IsTransient
                    && Equals(DefaultValue, other.DefaultValue);
            }
            return false;
        }

        public override string ToString()
        {
            // Example: a float property Speed in category Motion, description Max speed, id 3,
            // default 1, serialized, inheritance name Speed and not transient prints
            // PropertyMetadata<Single>:Speed, Motion, Max speed, 3, 1, True, Speed, False;
            // DefaultValue comes before IsSerialized here, unlike the constructor order.
            return string.Format("PropertyMetadata<{0}>:{1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}", typeof(T).Name, Name, Category, Description, PropertyId,
                Equals(DefaultValue, null) ? "{null}" : DefaultValue.ToString(), IsSerialized, InheritancePropertyName, IsTransient);
        }

        /// <summary>
        /// Describes whether the given metadata is "compatible"
        /// with this metadata.
        /// </summary>
        public override bool Matches(PropertyMetadata other)
        {
            // A null argument never matches.
            if (Equals(other, null))
            {
                return false;
            }

            // Exact runtime type comparison, so PropertyMetadata<int> never matches
            // PropertyMetadata<long> even with the same name.
            if (!other.GetType().Equals(GetType()))
            {
                return false;
            }

            // Only the name is compared, case-sensitively and ordinally; id, category,
            // description, flags and default are ignored, so two PropertyMetadata<int> named Width
            // with ids 1 and 2 match.
            return Name.Equals(other.Name);
        }

        /// <summary>
        /// Creates a property which uses metadata from this instance.
        /// </summary>
        public override Property ConstructBaseProperty(Referencing.BaseObject owner)
        {
            // Bridges the abstract base to the typed factory below, returning the Property<T> as
            // Property.
            return ConstructProperty(owner);
        }

        /// <summary>
        /// Retrieves the type of the value held by properties created with this
        /// propertymetadata ({T}).
        /// </summary>
        public override Type TypeOfProperty()
        {
            // Reports T itself, for example typeof(List<ulong>) for metadata created with that
            // type.
            return typeof(T);
        }

        public Property<T> ConstructProperty(Referencing.BaseObject owner)
        {
            // Each call passes owner and this metadata to a new Property<T>.
            return new Property<T>(owner, this);
        }
    }
}
