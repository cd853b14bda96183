/*
 * Wraps a reference to a serializable asset that may be absent, replaced or unloaded, so holders
 * keep one handle while the asset behind it changes. The abstract base keeps the asset id in step
 * with the referenced asset and forwards the asset's load and unload events when it implements
 * ILoadable. It also exposes events for reference changes and disposal. ObjectHandle<T> adds a
 * typed reference, raises the change events from SetReference and implements disposal. Handles are
 * turned into SurrogateObjectHandle for serialization.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using System;


namespace CaldaTra.Engine.Referencing
{
    public abstract class ObjectHandle : ILoadable, ISerializableTransformSource<SurrogateObjectHandle>
    {
        public ISerializableReferenceAsset BaseRef { get; protected set; }

        /// <summary>
        /// Reads the referenced asset's id when one is set, otherwise the id given at construction;
        /// setting writes both.
        /// </summary>
        public ulong SerializedReferenceId
        {
            get
            {
                if (BaseRef != null)
                {
                    return BaseRef.SerializedAssetId;
                }
                return serializedReferenceId;
            }
            set
            {
                serializedReferenceId = value;
                if (BaseRef != null)
                {
                    BaseRef.SerializedAssetId = value;
                }
            }
        }
        private ulong serializedReferenceId;

        /// <summary>
        /// The reference as ILoadable, or null when it does not implement it. Load state and the
        /// Load and Unload calls go through it.
        /// </summary>
        protected ILoadable asLoadable;

        public bool IsLoadable { get { return asLoadable != null; } }
        public bool ReferenceIsValid { get; protected set; }

        public event EventHandler ObjectLoaded;
        public event EventHandler ObjectUnloaded;
        public event EventHandler<ReferenceChangedEventArgs> BaseReferenceChanged;
        public event EventHandler<ObjectHandleDisposedArgs> HandleDisposed;

        public bool HasLoaded
        {
            get
            {
                // A non-loadable reference counts as loaded as soon as it is valid.
                if(IsLoadable)
                {
                    return asLoadable.HasLoaded;
                } 
                else
                {
                    return ReferenceIsValid;
                }
            }
        }

        internal ObjectHandle(ISerializableReferenceAsset baseRef)
        {
            // SetReference is virtual, so in an ObjectHandle<T> the override runs here, before the
            // derived constructor body, and sets Ref and ReferenceIsValid. No listener exists yet,
            // so no event fires.
            SetReference(baseRef);
        }

        internal ObjectHandle(ulong assetId)
        {
            // Built from an id alone, BaseRef stays null and ReferenceIsValid false until
            // ReferenceLoaded supplies the asset.
            this.serializedReferenceId = assetId;
        }

        internal virtual void SetReference(ISerializableReferenceAsset baseRef)
        {
            // Unhooks the previous loadable before swapping, so its events no longer reach this
            // handle.
            if (IsLoadable)
            {
                asLoadable.ObjectLoaded -= AsLoadable_ObjectLoaded;
                asLoadable.ObjectUnloaded -= AsLoadable_ObjectUnloaded;
            }

            BaseRef = baseRef;

            // Ids are reconciled in both directions: a handle with id 0 takes the asset's id, and
            // an asset with id 0 takes the handle's. For example, a handle built with id 42 and
            // given an asset with id 0 stamps 42 on the asset.
            if(serializedReferenceId == 0 && baseRef != null)
            {
                serializedReferenceId = baseRef.SerializedAssetId;
            }

            if(baseRef != null && baseRef.SerializedAssetId == 0)
            {
                baseRef.SerializedAssetId = serializedReferenceId;
            }

            asLoadable = baseRef as ILoadable;
            // IsLoadable follows asLoadable, so it is false whenever the current reference is not
            // loadable.
            if (asLoadable != null)
            {
                asLoadable.ObjectLoaded += AsLoadable_ObjectLoaded;
                asLoadable.ObjectUnloaded += AsLoadable_ObjectUnloaded;
            }
        }

        private void AsLoadable_ObjectLoaded(object sender, EventArgs e)
        {
            if(ObjectLoaded != null)
            {
                ObjectLoaded(sender, e);
            }
        }

        private void AsLoadable_ObjectUnloaded(object sender, EventArgs e)
        {
            if (ObjectUnloaded != null)
            {
                ObjectUnloaded(sender, e);
            }
        }

        internal void ReferenceLoaded(ISerializableReferenceAsset loadedAsset)
        {
            SetReference(loadedAsset);
        }

        protected void CallBaseReferenceChanged(ReferenceChangedEventArgs args)
        {
            if(BaseReferenceChanged != null)
            {
                BaseReferenceChanged(this, args);
            }
        }

        /// <summary>
        /// Lets subclasses skip building event arguments when nobody listens.
        /// </summary>
        protected bool HasBaseReferenceChanged { get { return BaseReferenceChanged != null; } }

        protected void CallHandleDisposed(ISerializableReferenceAsset disposedReference)
        {
            if(HandleDisposed != null)
            {
                HandleDisposed(this, new ObjectHandleDisposedArgs(disposedReference));
            }
        }

        public abstract void DisposeHandle();
        public abstract void DisposeHandleNoEvent();

        public void Load(ISystemProvider provider)
        {
            if (IsLoadable)
            {
                asLoadable.Load(provider);
            }
        }

        public void Unload(ISystemProvider systemProvider)
        {
            if (IsLoadable)
            {
                asLoadable.Unload(systemProvider);
            }
        }

        public override string ToString()
        {
            return "OH:" + (BaseRef == null ? $"{serializedReferenceId}:[null]" : $"{SerializedReferenceId}:[{BaseRef.ToString()}]");
        }

        public abstract Type GetHandleType();

        /// <summary>
        /// Clears all the listeners, called in DisposeHandle
        /// </summary>
        protected virtual void ClearListeners()
        {
            ObjectLoaded = null;
            ObjectUnloaded = null;
            BaseReferenceChanged = null;
            HandleDisposed = null;
        }

        /// <summary>
        /// The typed and untyped paths both produce a SurrogateObjectHandle built from this handle
        /// and the context.
        /// </summary>
        public SurrogateObjectHandle TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateObjectHandle(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
    }

    public class ObjectHandle<T> : ObjectHandle where T : ISerializableReferenceAsset
    {
        public T Ref { get; private set; }
        public event EventHandler<ReferenceChangedEventArgs<T>> ReferenceChanged;
        public object ParentScene { get; internal set; }

        public ObjectHandle(T assetReference) : base(assetReference)
        {
            
        }

        public ObjectHandle(ulong assetId) : base(assetId)
        {

        }

        internal override void SetReference(ISerializableReferenceAsset baseRef)
        {
            // Captured before the base call, so the change events carry both the old and the new
            // value.
            T oldReference = Ref;
            base.SetReference(baseRef);
            Ref = (T)baseRef;
            // Every call marks the handle valid, including one passing null; DisposeHandle and
            // DisposeHandleNoEvent clear it again.
            ReferenceIsValid = true;

            // ReferenceChanged fires before BaseReferenceChanged, both with the same argument
            // object.
            if(ReferenceChanged != null || HasBaseReferenceChanged)
            {
                ReferenceChangedEventArgs<T> referenceChangedEventArgs = new ReferenceChangedEventArgs<T>(this, oldReference, Ref);
                if(ReferenceChanged != null)
                {
                    ReferenceChanged(this, referenceChangedEventArgs);
                }

                CallBaseReferenceChanged(referenceChangedEventArgs);
            }
        }

        public override Type GetHandleType()
        {
            return typeof(T);
        }

        public override string ToString()
        {
            return "OH:" + (BaseRef == null ? $"{SerializedReferenceId}:[null]" : $"{SerializedReferenceId}:[{BaseRef.ToString()}]");
        }

        public override void DisposeHandle()
        {
            // Captured before clearing, so HandleDisposed listeners receive the asset while seeing
            // the handle already emptied. ClearListeners runs afterwards, so the listeners are
            // told before being removed.
            ISerializableReferenceAsset disposedReference = Ref;
            BaseRef = null;
            Ref = default;
            asLoadable = null;
            ReferenceIsValid = false;
            CallHandleDisposed(disposedReference);
            ClearListeners();
        }

        /// <summary>
        /// Performs the same reset as DisposeHandle without raising HandleDisposed; listeners are
        /// dropped silently.
        /// </summary>
        public override void DisposeHandleNoEvent()
        {
            BaseRef = null;
            Ref = default;
            asLoadable = null;
            ReferenceIsValid = false;
            ClearListeners();
        }

        protected override void ClearListeners()
        {
            base.ClearListeners();
            ReferenceChanged = null;
        }
    }

    public class ObjectHandleDisposedArgs : EventArgs
    {
        public ISerializableReferenceAsset AssetDisposed { get; private set; }

        public ObjectHandleDisposedArgs(ISerializableReferenceAsset assetDisposed)
        {
            AssetDisposed = assetDisposed;
        }
    }
}
