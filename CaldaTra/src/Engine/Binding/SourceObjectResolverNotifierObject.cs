/*
 * Exposes one named property of an object that announces changes by name, reading and writing it
 * through reflected accessors and relaying its change notices as SourceValueChanged. Bind must run
 * first: it looks the property up, caches its getter, setter and PropertyInfo, sets the bound flag
 * and subscribes to SimplePropertyChanged. While unbound, GetValue logs an error and returns null,
 * and SetValue logs and does nothing. Unbind detaches the handler and clears the flag, and a later
 * Bind can attach it again.
 */
using System;
using System.Reflection;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding
{
    /// <summary>
    /// Reflection-based resolver for objects that announce changes by name through
    /// SimplePropertyChanged.
    /// </summary>
    public class SourceObjectResolverNotifierObject : ISourceObjectResolver
    {
        /// <summary>
        /// Typed as the notifier interface so Bind and Unbind can attach and detach the handler
        /// without a cast.
        /// </summary>
        private ISimplePropertyChangeNotifier sourceObject;
        private string propertyName;

        private ISystemProvider systemProvider;
        private ILogSystem log;

        public event EventHandler SourceValueChanged;
        /// <summary>
        /// False until Bind finds the property; Unbind resets it while leaving the cached accessors
        /// in place.
        /// </summary>
        private bool isBound;

        public bool IsBound
        {
            get { return isBound; }
        }

        /// <summary>
        /// Cached by Bind so each get or set skips the name lookup; these stay null until the first
        /// successful Bind.
        /// </summary>
        private MethodInfo propertyGetMethod;
        private MethodInfo propertySetMethod;
        private PropertyInfo propertyBound;

        public SourceObjectResolverNotifierObject(ISimplePropertyChangeNotifier sourceObject, string propertyName, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();

            this.sourceObject = sourceObject;
            this.propertyName = propertyName;
        }

        /// <summary>
        /// Reads the cached PropertyInfo without checking the flag, so a call before any successful
        /// Bind throws NullReferenceException.
        /// </summary>
        public Type GetValueType()
        {
            return propertyBound.PropertyType;
        }

        public object GetValue()
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't GetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return null;
            }

            // The getter takes no arguments, so null is passed; a value-type result comes back
            // boxed.
            return propertyGetMethod.Invoke(sourceObject, null);
        }

        public void SetValue(object valueToSet)
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't SetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return;
            }

            // A read-only property leaves SetMethod null, so this call throws; a value of the
            // wrong type makes Invoke throw.
            propertySetMethod.Invoke(sourceObject, new object[] { valueToSet });
        }

        /// <summary>
        /// Unlike the other resolvers, the flag is only set once the property has been found.
        /// </summary>
        public void Bind()
        {
            Type objectType = sourceObject.GetType();
            // GetRuntimeProperty also finds inherited public properties.
            PropertyInfo foundProperty = objectType.GetRuntimeProperty(propertyName);

            if (foundProperty == null)
            {
                // Logs the runtime type rather than the instance.
                log.LogErrorSource("Can't bind on SourceObjectResolver for ObjectType {0} and Property {1} because that property doesn't exist! Binding Failed.", LogDomainType.CaldaTra, objectType, propertyName);
                isBound = false;
                return;
            }

            propertyGetMethod = foundProperty.GetMethod;
            propertySetMethod = foundProperty.SetMethod;
            propertyBound = foundProperty;

            isBound = true;
            // Any earlier subscription is removed first, so repeated binds raise
            // SourceValueChanged once per change.
            sourceObject.SimplePropertyChanged -= SourceObject_SimplePropertyChanged;
            sourceObject.SimplePropertyChanged += SourceObject_SimplePropertyChanged;
        }

        private void SourceObject_SimplePropertyChanged(object sender, SimplePropertyChangeEventArgs e)
        {
            // Only changes to the bound property are relayed; a null PropertyName in the args
            // throws here.
            if (e.PropertyName.Equals(propertyName))
            {
                if (this.SourceValueChanged != null)
                {
                    // Sender is the resolver and the args are null, so listeners fetch the new
                    // value through GetValue.
                    this.SourceValueChanged(this, null);
                }
            }
        }

        public void Unbind()
        {
            sourceObject.SimplePropertyChanged -= SourceObject_SimplePropertyChanged;
            isBound = false;
        }
    }
}
