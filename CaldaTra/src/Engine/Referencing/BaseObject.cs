using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CaldaTra.Engine.Referencing
{
    /// <summary>
    /// Base class for all objects in Stray.  Objects are property referenceable.
    /// </summary>
    public class BaseObject : ISerializableReferenceAsset, ISerializableTransformSource<SerializableBaseObject>, ISerializableTransformSource
    {
        #region properties
        private Dictionary<long, Property> propertiesById;
        private Dictionary<PropertyMetadata, Property> propertiesByMetadata;
        private Dictionary<string, Property> propertiesByName;
        private Dictionary<long, PropertyData> propertyDataById;
        private Dictionary<Property, EventHandler<PropertyChangedEventArgs>> propertyToHandlePropertyEvents;
        public Dictionary<string, List<MagicEvent>> MagicEvents;

        private List<Property> allProperties;

        public List<Property> AllProperties
        {
            get
            {
                // Returns a copy, so callers can add or remove entries without changing the
                // registered list, while the Property instances themselves are shared.
                return new List<Property>(allProperties);
            }
        }

        public ulong SerializedAssetId { get; set; }
        #endregion
        #region core

        public ISystemProvider OriginSystemProvider
        {
            get
            {
                return systemProvider;
            }
        }

        private Property<ObjectHandle> templateProperty;
        private ObjectHandlePropertyListener templateListener;

        public const string PropertyNameLogicalParent = "LogicalParent";

        /// <summary>
        /// Meta information for the [LogicalParent] property.
        /// </summary>
        PropertyMetadata<ObjectHandle> LogicalParentMetadata;
        /// <summary>
        /// Property that specifies the object that is a parent in logic.  This isn't necessarily the same as the VisualParent, but it generally is.
        /// This is used for the visual tree view and also for the @LogicalParent binding system.
        /// </summary>
        Property<ObjectHandle> LogicalParentProperty;
        private ObjectHandlePropertyListener logicalParentListener;

        public ObjectHandle Template { get { return templateProperty.Value; } set
            {
                if (value != null)
                {
                    Type handleType = value.GetHandleType();
                    // Only handles whose type derives from BaseObject are accepted; null is
                    // allowed and clears the template.
                    if (!typeof(BaseObject).GetTypeInfo().IsAssignableFrom(handleType.GetTypeInfo()))
                    {
                        throw new InvalidOperationException("BaseObject.Template needs to be an object that inherits from BaseObject");
                    }
                }
                templateProperty.Value = value;
            } }
        public ObjectHandle LogicalParent { get { return LogicalParentProperty.Value; } set
            {
                if (value != null)
                {
                    Type handleType = value.GetHandleType();
                    if (!typeof(BaseObject).GetTypeInfo().IsAssignableFrom(handleType.GetTypeInfo()))
                    {
                        throw new InvalidOperationException("BaseObject.LogicalParent needs to be an object that inherits from BaseObject");
                    }
                }
                LogicalParentProperty.Value = value;
            } }

        public const string PropertyNameDataContext = "DataContext";

        /// <summary>
        /// The property metadata for the DataContext property.
        /// </summary>
        private PropertyMetadata<object> DataContextMetadata;
        /// <summary>
        /// This is the "source" of data for data bindings.  Generally, this is another object deriving from baseobject,
        /// but it can be anything.
        /// </summary>
        protected Property<object> DataContextProperty;

        public object DataContext { get { return DataContextProperty.Value; } set
            {
                    DataContextProperty.Value = value;
            }
        }

        public const string PropertyNameLogicalChildren = "LogicalChildren";
        /// <summary>
        /// The property metadata for the LogicalChildren property.
        /// </summary>
        PropertyMetadata<List<ObjectHandle>> LogicalChildrenMetadata;
        /// <summary>
        /// All of the logical children of this object.  This is used as an alternative to storing all children within the templates.  Children that are created within this object's template
        /// or existing children that this object is the logical parent of will be shown in here.
        /// </summary>
        Property<List<ObjectHandle>> LogicalChildrenProperty;

        public List<ObjectHandle> LogicalChildren { get { return LogicalChildrenProperty.Value; } set
            {
                LogicalChildrenProperty.Value = value;
            } }

        private const string PropertyNameDataBindings = "DataBindings";
        /// <summary>
        /// The property metadata for the DataBindings property.
        /// </summary>
        PropertyMetadata<List<DataBinding>> DataBindingsMetadata;
        /// <summary>
        /// All of the data bindings that this object will use in order to connect properties to the DataContext.
        /// </summary>
        Property<List<DataBinding>> DataBindingsProperty;
        /// <summary>
        /// Read-only access to all data bindings.
        /// </summary>
        public List<DataBinding> DataBindings { get { return DataBindingsProperty.Value; } private set { DataBindingsProperty.Value = value; } }
        
        private const string PropertyNameEventDataBindings = "EventDataBindings";
        /// <summary>
        /// Meta information for the [EventBindings] property.
        /// </summary>
        PropertyMetadata<List<SimpleEventBinding>> EventDataBindingsMetadata;
        /// <summary>
        /// All of the data bindings that this objet will use in order to connect events to the DataContext.
        /// </summary>
        Property<List<SimpleEventBinding>> EventDataBindingsProperty;
        /// <summary>
        /// Read-only access to all event bindings.
        /// </summary>
        private List<SimpleEventBinding> EventDataBindings { get { return EventDataBindingsProperty.Value; } set { EventDataBindingsProperty.Value = value; } }
        #endregion

        #region baseobject

        /// <summary>
        /// The game provider for underlying game control.
        /// </summary>
        protected ISystemProvider systemProvider;
        /// <summary>
        /// The property system in charge of creating and accessing property metadata.
        /// </summary>
        protected IPropertySystem propertySystem;

        protected ILogSystem cb;

        /// <summary>
        /// The id of the type of this object.  This gets used by the reflection manifest.
        /// </summary>
        private int TypeId { get; set; }

        public BaseObject(ISystemProvider systemProvider)
        {
            cb = systemProvider.GetSystem<ILogSystem>();
            this.propertiesById = new Dictionary<long, Property>();
            this.propertiesByMetadata = new Dictionary<PropertyMetadata, Property>();
            this.propertiesByName = new Dictionary<string, Property>();
            this.propertyDataById = new Dictionary<long, PropertyData>();
            MagicEvents = new Dictionary<string, List<MagicEvent>>();
            propertyToHandlePropertyEvents = new Dictionary<Property, EventHandler<PropertyChangedEventArgs>>();
            allProperties = new List<Property>();

            // The type must already be in the type manifest system, because the id is fetched
            // before any property exists.
            TypeId = systemProvider.GetSystem<ITypeManifestSystem>().RetrieveIdByType(this.GetType());
            this.systemProvider = systemProvider;
            propertySystem = systemProvider.GetSystem<IPropertySystem>();
            // InitializeProperties is virtual and runs inside the base constructor, so an override
            // runs before the derived constructor body and sees its fields still unset.
            InitializeProperties();
        }

        public virtual void InitializeProperties()
        {
            // Template is set up first and with no inheritance property of its own, so the
            // template reference is always read locally.
            templateProperty = GetProperty<ObjectHandle>(CreateProperty("Template", "BaseObject", "Template that provides overriden values to his objects properties", true, string.Empty, false, (ObjectHandle)null));
            LogicalParentMetadata = CreateProperty(PropertyNameLogicalParent, "category", "description", true, string.Empty, false, (ObjectHandle)null);
            LogicalParentProperty = GetProperty(LogicalParentMetadata);

            // DataContext and EventDataBindings name LogicalParent as their inheritance property,
            // so a child without a local value takes these from its logical parent.
            DataContextMetadata = CreateProperty(PropertyNameDataContext, "category", "description", true, PropertyNameLogicalParent, false, (object)null);
            DataContextProperty = GetProperty(DataContextMetadata);
            DataBindingsMetadata = CreateProperty(PropertyNameDataBindings, "category", "description", true, string.Empty, false, (List<DataBinding>)null);
            DataBindingsProperty = GetProperty(DataBindingsMetadata);
            EventDataBindingsMetadata = CreateProperty(PropertyNameEventDataBindings, "category", "description", true, PropertyNameLogicalParent, false, (List<SimpleEventBinding>)null);
            EventDataBindingsProperty = GetProperty(EventDataBindingsMetadata);
            LogicalChildrenMetadata = CreateProperty(PropertyNameLogicalChildren, "category", "description", true, string.Empty, false, (List<ObjectHandle>)null);
            LogicalChildrenProperty = GetProperty(LogicalChildrenMetadata);

            // Listeners need every core property to exist, so this call comes after all of them
            // are created; a subclass that overrides this method must call the base or these
            // fields stay null.
            RegisterPropertyListeners();
        }

        private void RegisterPropertyListeners()
        {
            templateListener = new ObjectHandlePropertyListener(templateProperty);
            templateListener.ReferenceChanged += TemplateListener_ReferenceChanged;

            logicalParentListener = new ObjectHandlePropertyListener(LogicalParentProperty);
            logicalParentListener.ReferenceChanged += LogicalParentListener_ReferenceChanged;

            DataContextProperty.BasePropertyChanged += DataContextProperty_BasePropertyChanged;

            EventDataBindingsProperty.BasePropertyChanged += EventDataBindingsProperty_BasePropertyChanged;

            //always keep 'em fresh
            DataBindings = new List<DataBinding>();
            // Setting EventDataBindings after its change handler is attached raises that handler,
            // but it binds nothing while DataContext is still null.
            EventDataBindings = new List<SimpleEventBinding>();
        }

        private void EventDataBindingsProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebinds whenever the binding list is replaced, but only when there is a context to
            // bind against.
            if (DataContext != null)
            {
                List<SimpleEventBinding> oldEventBindings = e.BaseOldValue as List<SimpleEventBinding>;
                if (oldEventBindings != null)
                {
                    foreach (SimpleEventBinding binding in oldEventBindings)
                    {
                        binding.Unbind();
                    }
                }
                foreach (SimpleEventBinding binding in EventDataBindings)
                {
                    binding.Bind(this, DataContext);
                }
            }
        }

        private void DataContextProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Old bindings are released before new ones are made, so no binding is ever attached
            // to two contexts at once.
            if (e.BaseOldValue != null)
            {
                DoUnbinding();
            }
            // Setting DataContext to null only unbinds; bindings stay in the lists and bind again
            // when a new context arrives.
            if (e.BaseNewValue != null)
            {
                DoBindings();
            }
        }

        private void DoUnbinding()
        {
            int count = DataBindings.Count;
            for (int i = 0; i < count; i++)
            {
                DataBinding binding = DataBindings[i];
                binding.Unbind();
            }

            count = EventDataBindings.Count;
            for (int i = 0; i < count; i++)
            {
                SimpleEventBinding binding = EventDataBindings[i];
                binding.Unbind();
            }
        }

        private void DoBindings()
        {
            int count = DataBindings.Count;
            for (int i = 0; i < count; i++)
            {
                DataBinding binding = DataBindings[i];
                binding.Bind(this, DataContext);
            }

            count = EventDataBindings.Count;
            for (int i = 0; i < count; i++)
            {
                SimpleEventBinding binding = EventDataBindings[i];
                binding.Bind(this, DataContext);
            }
        }

        private void TemplateListener_ReferenceChanged(object sender, ReferenceChangedEventArgs e)
        {
            // A handle target that is not a BaseObject becomes null here, and the Template setter
            // rejects such handles up front.
            BaseObject BaseOldValue = e.BaseOldValue as BaseObject;
            BaseObject BaseNewValue = e.BaseNewValue as BaseObject;
            // Each property gets the old and new template so it can switch which object its
            // inherited value comes from; the names passed tell properties which inheritance
            // source changed.
            foreach (Property p in this.allProperties)
            {
                p.TemplateChanged(BaseOldValue, BaseNewValue, "Template");
            }
        }

        private void LogicalParentListener_ReferenceChanged(object sender, ReferenceChangedEventArgs e)
        {
            BaseObject BaseOldValue = e.BaseOldValue as BaseObject;
            BaseObject BaseNewValue = e.BaseNewValue as BaseObject;
            foreach (Property p in this.allProperties)
            {
                p.TemplateChanged(BaseOldValue, BaseNewValue, PropertyNameLogicalParent);
            }
        }

        public void AddBinding(DataBinding bindingToAdd)
        {
            DataBindings.Add(bindingToAdd);
            // A binding added before a context exists is bound later by DoBindings when
            // DataContext is set.
            if (DataContext != null)
            {
                bindingToAdd.Bind(this, DataContext);
            }
        }

        public void RemoveBinding(DataBinding bindingToRemove)
        {
            // Unbind only runs when the binding was in the list, so removing an unknown binding
            // does nothing.
            if (DataBindings.Remove(bindingToRemove))
            {
                bindingToRemove.Unbind();
            }
        }

        public void RemoveAllBindings()
        {
            // Every binding is unbound before the list is cleared, so none is left attached to the
            // context.
            foreach (DataBinding binding in DataBindings)
            {
                binding.Unbind();
            }
            DataBindings.Clear();
        }

        public void AddEventBinding(SimpleEventBinding bindingToAdd)
        {
            EventDataBindings.Add(bindingToAdd);
            if (DataContext != null)
            {
                bindingToAdd.Bind(this, DataContext);
            }
        }

        public void RemoveAllEventBindings()
        {
            foreach (SimpleEventBinding binding in EventDataBindings)
            {
                binding.Unbind();
            }
            EventDataBindings.Clear();
        }

        public void RebindAllEventBindings()
        {
            foreach (SimpleEventBinding binding in EventDataBindings)
            {
                binding.Bind(binding.SourceEventName, binding.TargetMethodName);
            }
        }

        public void RemoveEventBinding(SimpleEventBinding bindingToRemove)
        {
            if (EventDataBindings.Remove(bindingToRemove))
            {
                bindingToRemove.Unbind();
            }
        }

        public Property GetProperty(PropertyMetadata metadata, bool createOnMissing = false)
        {
            Property prop = null;
            // With createOnMissing false, a missing property is built but not registered; its
            // value is not kept on this object.
            bool doesntExist = !propertiesByMetadata.TryGetValue(metadata, out prop);
            if (doesntExist)
            {
                prop = metadata.ConstructBaseProperty(this);
                if (createOnMissing)
                {
                    addPropertyToThisObject(prop.BaseMetadata, prop);
                }
            }

            return prop;
        }

        public Property<T> GetProperty<T>(PropertyMetadata<T> metadata, bool createOnMissing = false)
        {
            Property prop = null;
            bool doesntExist = !propertiesByMetadata.TryGetValue(metadata, out prop);
            // isntType is also true when the property is missing, since a null prop never matches
            // Property<T>, so both flags together mean "missing or stored under another type".
            bool isntType = !(prop is Property<T>);
            // With createOnMissing set, a property stored under the same metadata but another type
            // reaches addPropertyToThisObject, and the Add calls there throw on the duplicate key.
            if (doesntExist || isntType)
            {
                // Without createOnMissing the new property is returned but never registered, so
                // later lookups build yet another one and its value is not kept on this object.
                prop = metadata.ConstructProperty(this);
                if (createOnMissing)
                {
                    addPropertyToThisObject(prop.BaseMetadata, prop);
                }
            }

            return prop as Property<T>;
        }

        public Property GetProperty(string propertyName, bool createOnMissing = false)
        {
            Property prop = null;
            bool doesntExist = !propertiesByName.TryGetValue(propertyName, out prop);
            if (doesntExist)
            {
                // Lookup by name relies on the property system knowing the name; these lookups are
                // not guarded here.
                prop = propertySystem.GetMetadataByName(propertyName).ConstructBaseProperty(this);
                if (createOnMissing)
                {
                    addPropertyToThisObject(prop.BaseMetadata, prop);
                }
            }

            return prop;
        }

        public Property<T> GetProperty<T>(string propertyName, bool createOnMissing = false)
        {
            Property prop = null;
            bool doesntExist = !propertiesByName.TryGetValue(propertyName, out prop);
            bool isntType = !(prop is Property<T>);
            if (doesntExist || isntType)
            {
                prop = propertySystem.GetMetadataByName<T>(propertyName).ConstructProperty(this);
                if (createOnMissing)
                {
                    addPropertyToThisObject(prop.BaseMetadata, prop);
                }
            }

            return prop as Property<T>;
        }

        public T GetValue<T>(PropertyMetadata<T> metadata)
        {
            // GetProperty builds a fresh, unregistered property when none exists, so a missing
            // property gives its default value rather than the exception below.
            Property<T> prop = GetProperty(metadata);
            if (prop == null)
            {
                cb.LogErrorSource("Property with Metadata {0} was not found on object {1} for GetValue", "CaldaTra", prop, "PUT_THE_ID_HERE");
                throw new KeyNotFoundException(string.Format("Property with Metadata {0} was not found on object {1} for GetValue", prop, "PUT_THE_ID_HERE"));
            }
            return prop.Value;
        }

        public T GetValue<T>(string propertyName)
        {
            Property<T> prop = GetProperty<T>(propertyName);
            if (prop == null)
            {
                cb.LogErrorSource("Property with name {0} was not found on object {1} for GetValue", "CaldaTra", propertyName, "PUT_THE_ID_HERE");
                throw new KeyNotFoundException(string.Format("Property with name {0} was not found on object {1} for GetValue", propertyName, "PUT_THE_ID_HERE"));
            }
            return prop.Value;
        }

        public bool HasProperty(PropertyMetadata metadata)
        {
            return propertiesByMetadata.ContainsKey(metadata);
        }

        public bool HasPropertyWithName(string propertyName)
        {
            return propertiesByName.ContainsKey(propertyName);
        }

        public void SetValue(PropertyMetadata metadata, object value)
        {
            Property prop = GetProperty(metadata, true);
            if (prop == null)
            {
                cb.LogErrorSource("Property with Metadata {0} was not found on object {1} for SetValue", "CaldaTra", prop, "PUT_THE_ID_HERE");
                return;
            }
            Type propValueType = prop.ValueType;
            // An array of strings is turned into a HashSet<string> before storing, so a value read
            // back as an array still fits a HashSet<string> property; any other value goes through
            // unchanged.
            if (propValueType == typeof(HashSet<string>))
            {
                string[] strArr = value as string[];
                if (strArr != null){
                    value = new HashSet<string>(strArr);
                }
            }
            prop.BaseValue = value;
        }

        public void SetValue<T>(PropertyMetadata<T> metadata, T value)
        {
            Property<T> prop = GetProperty(metadata, true);
            if (prop == null)
            {
                cb.LogErrorSource("Property with Metadata {0} was not found on object {1} for SetValue", "CaldaTra", prop, "PUT_THE_ID_HERE");
                return;
            }

            prop.Value = value;
        }

        public void SetValue(string propertyName, object value)
        {
            Property prop = GetProperty(propertyName, true);
            if (prop == null)
            {
                cb.LogErrorSource("Property with Metadata {0} was not found on object {1} for SetValue", "CaldaTra", prop, "PUT_THE_ID_HERE");
                return;
            }
            prop.BaseValue = value;
        }

        public void UnsetPropertyValue<T>(string propertyName)
        {
            Property<T> prop = GetProperty<T>(propertyName);
            if (prop != null)
            {
                // Property data is removed before the reset, so the reset value is not overridden
                // by stale per-object data.
                this.propertyDataById.Remove(prop.Metadata.PropertyId);
                prop.ResetToDefault();
            }
        }

        /// <summary>
        /// Sets the value and property data for a given property, mark directly like this if you'd like to skip generic type
        /// converting.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetValue<T>(string propertyName, T value)
        {
            Property<T> prop = GetProperty<T>(propertyName, true);
            if (prop == null)
            {
                cb.LogErrorSource("Property with Metadata {0} was not found on object {1} for SetValue", "CaldaTra", prop, "PUT_THE_ID_HERE");
                return;
            }
            prop.Value = value;
        }

        /// <summary>
        /// Set the property data for a given property
        /// </summary>
        /// <param name="propertyId"></param>
        /// <param name="data"></param>
        internal void SetPropertyData(long propertyId, PropertyData data)
        {
            // The indexer replaces any existing entry for the same id instead of throwing.
            this.propertyDataById[propertyId] = data;
        }

        internal bool TryGetPropertyData<T>(long propertyId, out PropertyData<T> data)
        {
            PropertyData pData;
            if (!propertyDataById.TryGetValue(propertyId, out pData))
            {
                data = null;
                return false;
            }
            // Data stored under another value type is treated as missing and yields false.
            data = pData as PropertyData<T>;
            return data != null;
        }

        /// <summary>
        /// Internalized method for registering a property with the object.
        /// </summary>
        /// <param name="metadata">The metadata for the property.</param>
        /// <param name="prop">The property itself.</param>
        private void addPropertyToThisObject(PropertyMetadata metadata, Property prop)
        {
            // All four collections must stay in step; Dictionary.Add throws on a duplicate id,
            // metadata or name, so a second property with the same name is rejected here.
            this.propertiesById.Add(metadata.PropertyId, prop);
            this.propertiesByMetadata.Add(metadata, prop);
            this.propertiesByName.Add(metadata.Name, prop);
            this.allProperties.Add(prop);
        }

        /// <summary>
        /// Creates 'owned' property metadata and registers it with the <c>[PropertySystem]</c>.
        /// </summary>
        /// <typeparam name="T">The value type of the property being created.</typeparam>
        /// <param name="name">The name of the property.  This needs to be unique.</param>
        /// <param name="category">The user-defined category of the property.</param>
        /// <param name="description">User-defined description of the property.</param>
        /// <param name="isSerialized">Whether or not the property will be serialized in [JSON].</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <returns>The property metadata for the created property.</returns>
        public PropertyMetadata<T> CreateProperty<T>(string name, string category, string description, bool isSerialized, T defaultValue)
        {
            cb.LogErrorSource("You're creating a property with true inheritance but using old constructors, fix this you idiot!  PropertyName is {0}", "CaldaTra", name);
            // This overload always inherits from Template and logs an error on every call.
            return CreateProperty(name, category, description, isSerialized, "Template", false, defaultValue);
        }

        /// <summary>
        /// Creates 'owned' property metadata and registers it with the <c>[PropertySystem]</c>.
        /// </summary>
        /// <typeparam name="T">The value type of the property being created.</typeparam>
        /// <param name="name">The name of the property.  This needs to be unique.</param>
        /// <param name="category">The user-defined category of the property.</param>
        /// <param name="description">User-defined description of the property.</param>
        /// <param name="isSerialized">Whether or not the property will be serialized in [JSON].</param>
        /// <param name="oldIsInherited">Whether or not the object will inherit values their [Template].  Old, use the other <c>CreateProperty</c>.</param>
        /// <param name="isTransient">Whether or not the property is transient.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <returns>The property metadata for the created property.</returns>
        public PropertyMetadata<T> CreateProperty<T>(string name, string category, string description, bool isSerialized, bool oldIsInherited, bool isTransient = false, T defaultValue = default(T))
        {
            // Only a false flag takes the path without inheritance; a true flag logs an error and
            // falls back to inheriting from Template.
            if (oldIsInherited == false)
            {
                return CreateProperty(name, category, description, isSerialized, string.Empty, isTransient, defaultValue);
            }
            cb.LogErrorSource("You're creating a property with true inheritance but using old constructors, fix this you idiot!  PropertyName is {0}", "CaldaTra", name);
            return CreateProperty(name, category, description, isSerialized, "Template", isTransient, defaultValue);
        }

        /// <summary>
        /// Same as the overload above, taken when the default is not a T: for a handle property
        /// whose default is given as the asset itself, the default becomes a handle to that asset.
        /// </summary>
        public PropertyMetadata<T> CreateProperty<T>(string name, string category, string description, bool isSerialized, bool oldIsInherited, bool isTransient, object defaultValue)
        {
            ISerializableReferenceAsset defaultAsset = defaultValue as ISerializableReferenceAsset;
            object defaultHandle = defaultAsset == null ? defaultValue : systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(defaultAsset);
            return CreateProperty(name, category, description, isSerialized, oldIsInherited, isTransient, (T)defaultHandle);
        }

        /// <summary>
        /// Creates 'owned' property metadata and registers it with the <c>[PropertySystem]</c>.
        /// </summary>
        /// <typeparam name="T">The value type of the property being created.</typeparam>
        /// <param name="name">The name of the property.  This needs to be unique.</param>
        /// <param name="category">The user-defined category of the property.</param>
        /// <param name="description">User-defined description of the property.</param>
        /// <param name="isSerialized">Whether or not the property will be serialized in [JSON].</param>
        /// <param name="inheritancePropertyName">The name of the property whose object this property inherits its value from.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <returns>The property metadata for the created property.</returns>
        public PropertyMetadata<T> CreateProperty<T>(string name, string category, string description, bool isSerialized, string inheritancePropertyName, T defaultValue)
        {
            return CreateProperty(name, category, description, isSerialized, inheritancePropertyName, false, defaultValue);
        }

        public PropertyMetadata<T> CreateProperty<T>(string name, string category, string description, bool isSerialized, string inheritancePropertyName, bool isTransient, T defaultValue)
        {
            // The property system decides on null here; a null result goes back to the caller and
            // no property or PropertyCreated event is made.
            PropertyMetadata<T> createdMeta = propertySystem.UpsertPropertyMetadata<T>(name, category, description, isSerialized, inheritancePropertyName, isTransient, defaultValue);
            if (createdMeta == null)
            {
                return null;
            }
            Property<T> created = CreateProperty(createdMeta);
            // PropertyCreated fires only for properties created through metadata upsert, not for
            // ones added through GetProperty with createOnMissing.
            if (PropertyCreated != null)
            {
                PropertyCreated(this, new PropertyCreatedEvent(this, createdMeta, created));
            }
            return createdMeta;
        }

        /// <summary>
        /// Creates 'owned' property metadata from named, optional arguments; what is left out has no
        /// inheritance, is serialized and not transient, and takes the type's default value.
        /// </summary>
        /// <typeparam name="T">The value type of the property being created.</typeparam>
        /// <param name="name">The name of the property.  This needs to be unique.</param>
        /// <param name="category">The user-defined category of the property.</param>
        /// <param name="description">User-defined description of the property.</param>
        /// <param name="serializable">Whether or not the property will be serialized in [JSON].</param>
        /// <param name="inheritancePropertyName">The name of the property whose object this property inherits its value from.</param>
        /// <param name="enabled">Whether or not the property is transient.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <param name="valueForDisplayIfNull">The value to show while the property holds null; the metadata has no place for it, so it is not kept.</param>
        /// <returns>The property metadata for the created property.</returns>
        public PropertyMetadata<T> CreateProperty<T>(string name, string category = "", string description = "", bool serializable = true, string inheritancePropertyName = "", bool enabled = false, T defaultValue = default(T), T valueForDisplayIfNull = default(T))
        {
            return CreateProperty(name, category, description, serializable, inheritancePropertyName, enabled, defaultValue);
        }

        public Property<T> CreateProperty<T>(PropertyMetadata<T> metadata)
        {
            Property<T> newProperty = new Property<T>(this, metadata);
            Property alreadyExistingProperty = null;
            // An already registered property wins and the freshly built one is thrown away; if
            // that property holds another value type, the cast returns null.
            if (this.propertiesByMetadata.TryGetValue(metadata, out alreadyExistingProperty))
            {
                return alreadyExistingProperty as Property<T>;
            }

            addPropertyToThisObject(metadata, newProperty);
            return newProperty;
        }

        public Property CreateProperty(PropertyMetadata metadata)
        {
            Property newProperty = metadata.ConstructBaseProperty(this);
            Property alreadyExistingProperty = null;
            // Same rule as the typed overload: the first property registered for a metadata is the
            // one kept.
            if (this.propertiesByMetadata.TryGetValue(metadata, out alreadyExistingProperty))
            {
                return alreadyExistingProperty;
            }

            addPropertyToThisObject(metadata, newProperty);
            return newProperty;
        }

        public void RegisterPropertyListener<T>(PropertyMetadata<T> metadata, EventHandler<PropertyChangedEventArgs<T>> method)
        {
            Property<T> propertyFromMetadata = GetProperty(metadata);
            RegisterPropertyListener(propertyFromMetadata, method);
        }

        public void RegisterPropertyListener<T>(Property<T> property, EventHandler<PropertyChangedEventArgs<T>> method)
        {
            property.PropertyChanged += method;
        }

        public event EventHandler<PropertyCreatedEvent> PropertyCreated;

        /// <summary>
        /// The list for a name is made on first registration; the same handler added twice is
        /// called twice.
        /// </summary>
        protected void RegisterMagicEvent(string eventName, MagicEvent eventToCall)
        {
            List<MagicEvent> eventList = null;
            if (!MagicEvents.TryGetValue(eventName, out eventList))
            {
                eventList = new List<MagicEvent>();
                MagicEvents[eventName] = eventList;
            }
            eventList.Add(eventToCall);
        }

        /// <summary>
        /// Removes one occurrence; an unknown name or handler is ignored, and an empty list stays
        /// in the map.
        /// </summary>
        protected void UnregisterMagicEvent(string eventName, MagicEvent eventToCall)
        {
            List<MagicEvent> eventList = null;
            if (!MagicEvents.TryGetValue(eventName, out eventList))
            {
                return;
            }
            eventList.Remove(eventToCall);
        }

        protected void CallMagicEvent(string eventName, object sender, EventArgs e)
        {
            List<MagicEvent> eventList = null;
            if (!MagicEvents.TryGetValue(eventName, out eventList))
            {
                return;
            }
            // Count is read each pass, so a handler that adds to the list during the call also
            // runs in that same call.
            for (int i = 0; i < eventList.Count; i++)
            {
                eventList[i].Invoke(sender, e);
            }
        }
        #endregion
        #region serialization

        public SerializableBaseObject TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SerializableBaseObject(this, serializationContext);
        }

        public virtual void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
        {
        }

        public virtual void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
        {
            foreach (Property prop in AllProperties)
            {
                // Only locally set, serialized properties count; inherited or default handles
                // belong to another object and are not gathered here.
                if (prop.ValueSourceType == Property.ValueSource.Local && prop.BaseMetadata.IsSerialized == true)
                {
                    ObjectHandle objHandle = prop.BaseValue as ObjectHandle;
                    if (objHandle != null)
                    {
                        allHandlesOwned.Add(objHandle);
                    }
                }
            }
        }
        #region overrides

        public virtual void HandleAssetUnloaded()
        {
            // Properties are released first, then the listeners are detached and released, and
            // bindings are dropped last so no change event rebinds during teardown.
            foreach (Property p in this.allProperties)
            {
                p.HandleDisposed();
            }
            // The listeners are set to null, so a second call to this method throws.
            templateListener.ReferenceChanged -= TemplateListener_ReferenceChanged;
            templateListener.HandleDispose();
            templateListener = null;
            logicalParentListener.ReferenceChanged -= LogicalParentListener_ReferenceChanged;
            logicalParentListener.HandleDispose();
            logicalParentListener = null;
            DataContextProperty.BasePropertyChanged -= DataContextProperty_BasePropertyChanged;
            EventDataBindingsProperty.BasePropertyChanged -= EventDataBindingsProperty_BasePropertyChanged;
            // DataContext remains set after unloading, but with the change handler detached,
            // nothing rebinds.
            DoUnbinding();
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
        #endregion
        #endregion
    }
}
