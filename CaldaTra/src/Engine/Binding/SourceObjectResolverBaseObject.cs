/*
 * Exposes one named Property of a BaseObject as a binding source. Bind looks the property up and
 * subscribes to its change event; GetValue and SetValue go through its BaseValue; each change is
 * re-raised as SourceValueChanged with this resolver as sender and null event data. Until Bind
 * runs, GetValue and SetValue only log an error and return nothing.
 */
using System;
using System.Reflection;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;

namespace CaldaTra.Engine.Binding
{
    public class SourceObjectResolverBaseObject : ISourceObjectResolver
    {
        private BaseObject sourceObject;
        private string propertyName;
        private Property sourceProperty;

        private ISystemProvider systemProvider;
        private ILogSystem log;

        public event EventHandler SourceValueChanged;
        private bool isBound;

        public bool IsBound
        {
            get { return isBound; }
        }

        public SourceObjectResolverBaseObject(BaseObject sourceObject, string propertyName, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();

            this.sourceObject = sourceObject;
            this.propertyName = propertyName;
        }

        public Type GetValueType()
        {
            // sourceProperty is assigned only in Bind, so this needs Bind to have run first.
            return sourceProperty.ValueType;
        }

        public object GetValue()
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't GetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return null;
            }

            return sourceProperty.BaseValue;
        }

        public void SetValue(object valueToSet)
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't SetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return;
            }

            sourceProperty.BaseValue = valueToSet;
        }

        public void Bind()
        {
            // The flag is set before the lookup, and each call adds another subscription, so pair
            // each Bind with one Unbind to keep a single subscription.
            isBound = true;
            sourceProperty = sourceObject.GetProperty(propertyName, false);
            sourceProperty.BasePropertyChanged += SourceProperty_BasePropertyChanged;
        }

        public void Unbind()
        {
            isBound = false;
            // Guards against Unbind before any Bind; the property reference itself is kept
            // afterwards.
            if (sourceProperty != null)
            {
                sourceProperty.BasePropertyChanged -= SourceProperty_BasePropertyChanged;
            }
        }

        private void SourceProperty_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.SourceValueChanged != null)
            {
                // The event data is null, so subscribers must re-read the value through GetValue
                // rather than from the arguments.
                this.SourceValueChanged(this, null);
            }
        }
    }
}
