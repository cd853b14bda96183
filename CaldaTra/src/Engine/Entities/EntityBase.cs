using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;

namespace CaldaTra.Engine.Entities
{
  [Serializable]
  public class EntityBase : PrefabEligibleObject, IGarbageContainer
  {
    public string Name { get => nameProperty.Value; set => nameProperty.Value = value; }
    private Property<string> nameProperty;

    public EngineInstance Engine { get; set; }

    #region Parent Scene
    public const string PropertyNameParentScene = "EntityParentScene";
    private PropertyMetadata<ObjectHandle<Scene>> ParentSceneMetadata;
    private Property<ObjectHandle<Scene>> ParentSceneProperty;

    /// <summary>
    /// The scene that contains this entity.  Note that entities can exist independently of scenes.
    /// </summary>
    public ObjectHandle<Scene> ParentScene
    {
      get
      {
        return ParentSceneProperty.Value;
      }
      set
      {
        ParentSceneProperty.Value = value;
      }
    }
    #endregion

    #region Tags
    public const string PropertyNameTags = "EntityBase_Tags";
    private PropertyMetadata<EntityTags> TagsMetadata;
    private Property<EntityTags> TagsProperty;

    public EntityTags Tags
    {
      get
      {
        return TagsProperty.Value;
      }

      set
      {
        TagsProperty.Value = value;
      }
    }
    #endregion

    /// <summary>
    /// This is a nice way to use the CTransform.  Why?  Because you can internalize the transform
    /// with the entity while still designing components without knowing best practices for obtaining
    /// the transformation component - it's also typed to speed things up, but it is flexable as well.
    /// </summary>
    private ObjectHandle<CTransform> _transform;
    /// <summary>
    /// The first lookup is cached, so a CTransform added after the first call is not picked up, and
    /// if none is present yet a later call searches again.
    /// </summary>
    public ObjectHandle<CTransform> Transform { get
      {
        if (_transform == null)
        {
          _transform = GetComponent<CTransform>();
        }
        return _transform;
      }
    }
    private Property<ComponentList> _componentsProperty;
    public ComponentList Components
    {
      get
      {
        return _componentsProperty.Value;
      }
    }

    private IAssetCacheSystem assetCacheSystem;
    /// <summary>
    /// Allows for the creation of an off-scene entity -OR- placed in the editor
    /// </summary>
    public EntityBase(ISystemProvider systemProvider) : base(systemProvider)
    {
      this.assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
    }

    /// <summary>
    /// Allows for the creation of an off-scene entity -OR- placed in the editor
    /// </summary>
    public EntityBase(string Name, ISystemProvider systemProvider) : this(systemProvider)
    {
      this.Name = Name;
    }

    public override void InitializeProperties()
    {
      base.InitializeProperties();
      nameProperty = GetProperty(
        CreateProperty<string>(
          nameof(Name),
          nameof(EntityBase),
          "",
          true,
          string.Empty,
          enabled: false,
          valueForDisplayIfNull: "<Unnamed>"));
      // The change handler is attached before the first value is assigned, so the events of the
      // initial list are hooked up by that handler and not separately.
      _componentsProperty = GetProperty(CreateProperty<ComponentList>(
        nameof(ComponentList),
        nameof(EntityBase),
        "",
        true,
        "Template",
        true,
        null));
      // A component list that is replaced later, for example by deserialization, has its events
      // moved from the old list to the new one.
      _componentsProperty.PropertyChanged += _componentsProperty_PropertyChanged;

      _componentsProperty.Value = new ComponentList();

      ParentSceneMetadata = CreateProperty<ObjectHandle<Scene>>(PropertyNameParentScene, "category", "description", true, "Template", null);
      ParentSceneProperty = GetProperty(ParentSceneMetadata);

      // A tag value of None means no flags are set, so HasAllTags(None) is always true and
      // HasAnyTags(None) is always false.
      TagsMetadata = CreateProperty<EntityTags>(PropertyNameTags, "category", "description", true, EntityTags.None);
      TagsProperty = GetProperty(TagsMetadata);
    }

    public bool HasAllTags(EntityTags tag)
    {
      var MyTags = this.Tags;

      // All bits of the mask must be present; with tags 0b101, asking for 0b100 gives true and
      // asking for 0b110 gives false.
      return (tag & MyTags) == tag;
    }
    public bool HasAnyTags(EntityTags tag)
    {
      var MyTags = this.Tags;

      return (tag & MyTags) != 0;
    }
    public void AddTag(EntityTags tag)
    {
      Tags |= tag;
    }
    public void RemoveTag(EntityTags tag)
    {
      // Clearing bits that are not set leaves the tags unchanged.
      Tags = Tags & ~tag;
    }

    private void _componentsProperty_PropertyChanged(object sender, PropertyChangedEventArgs<ComponentList> e)
    {
      // Unsubscribing from the old list stops a replaced list from still calling this entity when
      // its components change.
      if (e.OldValue != null)
      {
        e.OldValue.OnComponentRemoved -= Components_OnComponentRemoved;
        e.OldValue.OnComponentRegistered -= Components_OnComponentRegistered;
        e.OldValue.OnComponentAdded -= Components_OnComponentAdded;
      }
      if (e.NewValue != null)
      {
        e.NewValue.OnComponentRemoved += Components_OnComponentRemoved;
        e.NewValue.OnComponentRegistered += Components_OnComponentRegistered;
        e.NewValue.OnComponentAdded += Components_OnComponentAdded;
      }
    }

    private void Components_OnComponentAdded(ObjectHandle obj)
    {
      ((ComponentBase)obj.BaseRef).OnAdded(this);
    }

    private void Components_OnComponentRegistered(ObjectHandle obj)
    {
      // Engine must be set before any component is registered, because it is used here without a
      // null check.
      Engine.RegisterComponent(obj);
      ((ComponentBase)obj.BaseRef).OnRegistered(this);
    }

    private void Components_OnComponentRemoved(ObjectHandle obj)
    {
      // Only the engine registration is undone here; OnRemoved is not called on the component,
      // unlike OnAdded and OnRegistered.
      Engine.RemoveComponent(obj);
    }

    public void AddComponent(ComponentBase untypedComponent)
    {
      _componentsProperty.Value.Add(assetCacheSystem.RequestHandleForAsset((ISerializableReferenceAsset)untypedComponent));
    }
    public void AddComponent<T>(ObjectHandle<T> c) where T : ComponentBase
    {
      _componentsProperty.Value.Add(c);
    }
    public void AddComponent<T>(T component) where T : ComponentBase
    {
      _componentsProperty.Value.Add(assetCacheSystem.RequestHandleForAsset(component));
    }
    public void RemoveComponent(ObjectHandle<ComponentBase> c)
    {
      _componentsProperty.Value.Remove(c);
    }
    #region Events
    public void OnEntityAdded()
    {
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        ((ComponentBase)_componentsProperty.Value[i].BaseRef).OnEntityAdded();
      }
    }

    public void OnEntityRemoved()
    {
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        ((ComponentBase)_componentsProperty.Value[i].BaseRef).OnEntityRemoved();
      }
    }

    public void Process()
    {
      _componentsProperty.Value.Process();
    }
    #endregion
    #region Query Methods
    /// <summary>
    /// Gets a reference to the first instance of the type, or null if none exist.
    /// </summary>
    public ObjectHandle<T> GetComponent<T>() where T : ComponentBase
    {
      // The stored handle is typed for the component's own class, so a component of a class
      // derived from T gets a new T-typed handle to it; null when no component matches.
      ObjectHandle found = GetComponentOfBaseType(typeof(T));
      return found as ObjectHandle<T> ?? (found == null ? null : new ObjectHandle<T>((T)found.BaseRef));
    }

    /// <summary>
    /// Gets a reference to the first instance of the type, or null if none exist.
    /// </summary>
    public ObjectHandle GetComponentOfBaseType(Type T)
    {
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        ObjectHandle d = _componentsProperty.Value[i];
        // IsAssignableFrom also matches subclasses and interfaces, so the first component in list
        // order whose type derives from T is returned.
        if (T.IsAssignableFrom(d.GetHandleType()))
        {
          return d;
        }
      }

      return null;
    }

    /// <summary>
    /// Gets all references of the type and the concrete base types included.
    /// </summary>
    public List<ObjectHandle> GetComponentsOfBaseType(Type T)
    {
      List<ObjectHandle> results = new List<ObjectHandle>();
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        ObjectHandle d = _componentsProperty.Value[i];
        if (T.IsAssignableFrom(d.GetHandleType()))
        {
          results.Add(d);
        }
      }

      return results;
    }
    /// <summary>
    /// Gets a reference to the first instance of the type, or null if none exist.
    /// </summary>
    public ObjectHandle<T> GetComponentWithTag<T>(ushort tag) where T : ComponentBase
    {
      ObjectHandle found = GetComponentOfBaseTypeWithTag(typeof(T), tag);
      return found as ObjectHandle<T> ?? (found == null ? null : new ObjectHandle<T>((T)found.BaseRef));
    }

    /// <summary>
    /// Gets a reference to the first instance of the type, or null if none exist.
    /// </summary>
    public ObjectHandle GetComponentOfBaseTypeWithTag(Type T, ushort tag)
    {
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        ObjectHandle d = _componentsProperty.Value[i];
        if (T.IsAssignableFrom(d.GetHandleType()))
        {
          var cc = d.BaseRef as ComponentBase;
          // The tag is compared for exact equality, and a handle whose reference is not a
          // ComponentBase is skipped.
          if (cc != null && cc.Tag == tag)
          {
            return d;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Gets all references of the type and the concrete base types included.
    /// </summary>
    public List<ObjectHandle> GetComponentsOfBaseTypeWithTag(Type T, ushort tag)
    {
      List<ObjectHandle> results = new List<ObjectHandle>();
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        var ccBase = _componentsProperty.Value[i];
        if (T.IsAssignableFrom(ccBase.GetHandleType()))
        {
          var cc = ccBase.BaseRef as ComponentBase;
          if (cc != null && cc.Tag == tag)
          {
            results.Add(ccBase);
          }
        }
      }

      return results;
    }

    public bool HasComponent<T>() where T : ComponentBase
    {
      return HasComponent(typeof(T));
    }

    public bool HasComponent(Type T)
    {
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        var ccBase = _componentsProperty.Value[i];
        if (T.IsAssignableFrom(ccBase.GetHandleType()))
        {
          return true;
        }
      }
      return false;
    }

    public bool HasComponentWithTag<T>(ushort tag) where T : ComponentBase
    {
      return HasComponentWithTag(typeof(T), tag);
    }

    public bool HasComponentWithTag(Type T, ushort tag)
    {
      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        var ccBase = _componentsProperty.Value[i];
        if (T.IsAssignableFrom(ccBase.GetHandleType()))
        {
          var cc = (ccBase.BaseRef as ComponentBase);
          if (cc != null && cc.Tag == tag)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// A new list is returned each time, so callers can change it without touching the component
    /// list.
    /// </summary>
    public List<ObjectHandle> ReferencesInThisGarbageContainer()
    {
      List<ObjectHandle> results = new List<ObjectHandle>(_componentsProperty.Value.Count);

      for (int i = 0; i < _componentsProperty.Value.Count; i++)
      {
        results.Add(_componentsProperty.Value[i]);
      }

      return results;
    }

    #endregion

    #region Overrides
    public override string ToString()
    {
      return "Entity: " + Name + " " + SerializedAssetId;
    }
    #endregion
  }
}
