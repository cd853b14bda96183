/*
 * Keeps a value on one object in step with a value on another, using a pair of resolvers built to
 * suit the kind of each object. Configuration properties are set first. Bind then builds and binds
 * both resolvers, subscribes to their change events according to BindMode, picks a string
 * converter when none is given, can copy a first value across, and marks the binding as bound,
 * which freezes the configuration until Unbind. Each copy passes through the optional converter
 * and a shared isHandlingTrigger flag, which stops a copy from starting while another is running.
 */
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.CodeDom;

namespace CaldaTra.Engine.Binding
{
    public class DataBinding : ISerializableTransformSource<SurrogateDataBinding>
    {
        #region Backing fields

        /// <summary>
        /// Backing fields are written only while IsBound is false. Each public setter checks that
        /// first and logs the attempt instead of writing once the binding is bound.
        /// </summary>
        object targetObject;
        string targetValuePath;
        object sourceObject;
        string sourceValuePath;
        BindingMode bindMode;
        TwoWayBindingSyncMode twoWaySyncMode;
        /// <summary>
        /// Null means values are copied unchanged. Bind fills this with a string converter for
        /// one-way bindings into a string target.
        /// </summary>
        IDataConverter dataConverter;
        bool doInitialBinding;
        #endregion

        #region Public properties
        public object TargetObject
        {
            get
            {
                return targetObject;
            }
            set
            {
                if (!CheckIfIsBound(nameof(TargetObject))) targetObject = value;
            }
        }

        public string TargetValuePath
        {
            get
            {
                return targetValuePath;
            }
            set
            {
                if (!CheckIfIsBound(nameof(TargetValuePath))) targetValuePath = value;
            }
        }

        public object SourceObject
        {
            get
            {
                return sourceObject;
            }
            set
            {
                if (!CheckIfIsBound(nameof(SourceObject))) sourceObject = value;
            }
        }

        public string SourceValuePath
        {
            get
            {
                return sourceValuePath;
            }
            set
            {
                if (!CheckIfIsBound(nameof(SourceValuePath))) sourceValuePath = value;
            }
        }

        public BindingMode BindMode
        {
            get
            {
                return bindMode;
            }
            set
            {
                if (!CheckIfIsBound(nameof(BindMode))) bindMode = value;
            }
        }

        public TwoWayBindingSyncMode TwoWaySyncMode
        {
            get
            {
                return twoWaySyncMode;
            }
            set
            {
                if (!CheckIfIsBound(nameof(TwoWayBindingSyncMode))) twoWaySyncMode = value;
            }
        }

        public IDataConverter DataConverter
        {
            get
            {
                return dataConverter;
            }
            set
            {
                if (!CheckIfIsBound(nameof(DataConverter))) dataConverter = value;
            }
        }

        public bool DoInitialBinding
        {
            get
            {
                return doInitialBinding;
            }
            set
            {
                if (!CheckIfIsBound(nameof(DoInitialBinding))) doInitialBinding = value;
            }
        }

        /// <summary>
        /// Set true only as the last step of Bind and false at the start of Unbind, so the
        /// automatic converter assignment inside Bind still passes the setter guard.
        /// </summary>
        public bool IsBound { get; private set; }

        /// <summary>
        /// Filled by Bind from the runtime type of SourceObject; it selects which resolver class is
        /// built.
        /// </summary>
        public BindingSourceObjectClassType SourceObjectClassType { get; private set; }

        public BindingSourceObjectClassType TargetObjectClassType { get; private set; }

        #endregion

        #region Private Properties

        private ISystemProvider systemProvider;
        private ILogSystem log;

        private ISourceObjectResolver sourceResolver;
        private ISourceObjectResolver targetResolver;
        /// <summary>
        /// Re-entrancy guard shared by both copy directions. While one copy runs, a change event
        /// raised by the resolver being written finds it set and returns, so a two-way binding does
        /// not echo the value back.
        /// </summary>
        private bool isHandlingTrigger;
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults are one-way from source to target with the initial copy enabled. For a two-way
        /// binding, the initial copy runs from source to target.
        /// </summary>
        public DataBinding(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();
            BindMode = BindingMode.SourceToTarget;
            TwoWaySyncMode = TwoWayBindingSyncMode.SyncTargetToSource;
            DoInitialBinding = true;
        }

        /// <summary>
        /// Leaves both objects null. They must be supplied, for example through Bind(BaseObject,
        /// object), before the binding is made.
        /// </summary>
        public DataBinding(string targetPropertyName, string sourcePropertyName, ISystemProvider systemProvider) : this(systemProvider)
        {
            TargetValuePath = targetPropertyName;
            SourceValuePath = sourcePropertyName;
        }

        public DataBinding(BaseObject targetObject, string targetValuePath, object sourceObject, string sourcePropertyName, ISystemProvider systemProvider) : this(systemProvider)
        {
            TargetObject = targetObject;
            SourceObject = sourceObject;
            TargetValuePath = targetValuePath;
            SourceValuePath = sourcePropertyName;
        }
        #endregion

        /// <summary>
        /// Sets both objects, then performs the full Bind. The guarded setters refuse the new
        /// objects if this instance is already bound.
        /// </summary>
        public void Bind(BaseObject targetObject, object sourceObject)
        {
            TargetObject = targetObject;
            SourceObject = sourceObject;
            Bind();
        }

        public void Bind()
        {
            // Starts from a cleared guard so the initial copy below is not skipped.
            isHandlingTrigger = false;

            // Class types are resolved from the runtime objects: a BaseObject is checked first,
            // then a change notifier, and anything else is treated as a plain object.
            SourceObjectClassType = SourceObjectResolverHelper.DetermineSourceObjectClassType(SourceObject);
            TargetObjectClassType = SourceObjectResolverHelper.DetermineSourceObjectClassType(TargetObject);

            // A path of "." gives a resolver for the object itself instead of one of its members.
            // Each resolver is bound before events are attached and before any value is read.
            sourceResolver = SourceObjectResolverHelper.ConstructSourceResolver(SourceObject, SourceValuePath, SourceObjectClassType, systemProvider);
            sourceResolver.Bind();
            targetResolver = SourceObjectResolverHelper.ConstructSourceResolver(TargetObject, TargetValuePath, TargetObjectClassType, systemProvider);
            targetResolver.Bind();

            // Source-to-target and two-way bindings listen to the source; target-to-source and
            // two-way bindings listen to the target.
            if (BindMode == BindingMode.SourceToTarget || BindMode == BindingMode.TwoWay)
            {
                sourceResolver.SourceValueChanged += SourceResolver_SourceValueChanged;
            }

            if (BindMode == BindingMode.TargetToSource || BindMode == BindingMode.TwoWay)
            {
                targetResolver.SourceValueChanged += TargetResolver_TargetValueChanged;
            }

            // Only a one-way binding into a string target gets an automatic converter; two-way
            // bindings and non-string targets keep copying raw values. Example: an int source
            // bound SourceToTarget to a string target gets the source-to-target string converter.
            if (DataConverter == null)
            {
                if (targetResolver.GetValueType() == typeof(string) && BindMode == BindingMode.SourceToTarget) // Convert other objects to string.
                {
                    DataConverter = new PropertyValueSourceToTargetStringConverter();
                }
                else if (targetResolver.GetValueType() == typeof(string) && BindMode == BindingMode.TargetToSource) // Convert string back to other object type.
                {
                    DataConverter = new PropertyValueTargetToSourceStringConverter();
                }
            }

            // The initial copy follows the binding direction. For two-way, SyncTargetToSource
            // pushes the source value into the target, and SyncSourceToTarget pulls the target
            // value into the source.
            if (DoInitialBinding)
            {
                if (BindMode == BindingMode.TargetToSource)
                {
                    SetSourceToValueOfTarget();
                }
                else if (BindMode == BindingMode.SourceToTarget)
                {
                    SetTargetToValueOfSource();
                }
                else if (BindMode == BindingMode.TwoWay)
                {
                    if (TwoWaySyncMode == TwoWayBindingSyncMode.SyncTargetToSource)
                    {
                        SetTargetToValueOfSource();
                    }
                    else if (TwoWaySyncMode == TwoWayBindingSyncMode.SyncSourceToTarget)
                    {
                        SetSourceToValueOfTarget();
                    }
                }
            }

            // Set last so every guarded setter above, including the converter assignment, still
            // accepted its value.
            IsBound = true;
        }

        /// <summary>
        /// Removes exactly the handlers Bind attached. BindMode cannot change while bound, so the
        /// same mode tests select the same events.
        /// </summary>
        public void Unbind()
        {
            if (!IsBound)
            {
                log.LogErrorSource("Can't unbind a Binding that hasn't been bound, SourceObject {0} SourcePropertyName {1} and TargetObject {2} TargetPropertyName {3}", nameof(CaldaTra), SourceObject, SourceValuePath, TargetObject, TargetValuePath);
                return;
            }

            // Cleared before detaching, so the configuration can be changed again once this
            // returns.
            IsBound = false;

            if (BindMode == BindingMode.SourceToTarget || BindMode == BindingMode.TwoWay)
            {
                sourceResolver.SourceValueChanged -= SourceResolver_SourceValueChanged;
            }

            if (BindMode == BindingMode.TargetToSource || BindMode == BindingMode.TwoWay)
            {
                targetResolver.SourceValueChanged -= TargetResolver_TargetValueChanged;
            }

            sourceResolver.Unbind();
            targetResolver.Unbind();
        }

        /// <summary>
        /// Copies target to source: reads the target, converts the value back if a converter is
        /// set, and writes the source. Returns at once if a copy is already running.
        /// </summary>
        private void SetSourceToValueOfTarget()
        {
            if (isHandlingTrigger) return;
            isHandlingTrigger = true;
            object newTargetValue = targetResolver.GetValue();

            if (DataConverter != null)
            {
                newTargetValue = DataConverter.ConvertFromTargetBackToSource(newTargetValue);
            }

            sourceResolver.SetValue(newTargetValue);
            isHandlingTrigger = false;
        }

        /// <summary>
        /// Copies source to target. The resolver checks come before the guard is raised, so an
        /// early return on a missing or unbound source resolver leaves the guard clear.
        /// </summary>
        private void SetTargetToValueOfSource()
        {
            if (isHandlingTrigger) return;

            if (sourceResolver == null)
            {
                log.LogErrorSource("Can't set target to value of source due to source resolver being null. SourceProperty: {0} TargetProperty: {1}", nameof(CaldaTra), SourceValuePath, TargetValuePath);
                return;
            }
            else if (!sourceResolver.IsBound)
            {
                log.LogErrorSource("Can't set target to value of source due to source resolver not being bound. SourceProperty: {0} TargetProperty: {1}", nameof(CaldaTra), SourceValuePath, TargetValuePath);
                return;
            }
            isHandlingTrigger = true;
            object newTargetValue = sourceResolver.GetValue();

            if (DataConverter != null)
            {
                newTargetValue = DataConverter.ConvertFromSourceToTarget(newTargetValue);
            }

            targetResolver.SetValue(newTargetValue);
            isHandlingTrigger = false;
        }

        private void SourceResolver_SourceValueChanged(object sender, EventArgs e)
        {
            SetTargetToValueOfSource();
        }
        private void TargetResolver_TargetValueChanged(object sender, EventArgs e)
        {
            SetSourceToValueOfTarget();
        }

        /// <summary>
        /// Returns true and logs when the binding is bound. Setters write their field only when
        /// this returns false.
        /// </summary>
        private bool CheckIfIsBound(string propertyAttemptName)
        {
            if (IsBound)
            {
                log.LogErrorSource("Attempt to change property {0} on Binding failed, already bound to object {1}", nameof(CaldaTra), propertyAttemptName, targetObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the serializable surrogate from this binding. The untyped overload below returns
        /// the same object for callers that only know the interface.
        /// </summary>
        public SurrogateDataBinding TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateDataBinding(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
    }
}
