/*
 * Binds to a property of an arbitrary object through reflection, for sources that offer no change
 * notification. Bind finds the property by name on the runtime type and caches its getter, setter
 * and PropertyInfo; GetValue and SetValue invoke those cached methods on the source object, and
 * GetValueType reads the cached property's type. The shown code never raises SourceValueChanged,
 * so targets only see values when they read them, and a warning saying so is logged on every
 * successful Bind.
 */
using System;
using System.Reflection;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding
{
    public class SourceObjectResolverDumbObject : ISourceObjectResolver
    {
        private object sourceObject;
        private string propertyName;

        private ISystemProvider systemProvider;
        private ILogSystem log;

        public event EventHandler SourceValueChanged;
        private bool isBound;

        public bool IsBound
        {
            get { return isBound; }
        }

        private MethodInfo propertyGetMethod;
        private MethodInfo propertySetMethod;
        private PropertyInfo propertyBound;

        public SourceObjectResolverDumbObject(object sourceObject, string propertyName, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();

            this.sourceObject = sourceObject;
            this.propertyName = propertyName;
        }

        public Type GetValueType()
        {
            // propertyBound is set only by a successful Bind, so this needs one first.
            return propertyBound.PropertyType;
        }

        public object GetValue()
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't GetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return null;
            }

            // GetMethod is null for a write-only property, so reading such a binding fails here;
            // an exception thrown inside the getter arrives wrapped in TargetInvocationException.
            return propertyGetMethod.Invoke(sourceObject, null);
        }

        public void SetValue(object valueToSet)
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't SetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return;
            }

            // SetMethod is null for a read-only property; valueToSet must be assignable to the
            // property type or Invoke throws ArgumentException.
            propertySetMethod.Invoke(sourceObject, new object[] { valueToSet });
        }

        /// <summary>
        /// The flag is set only after the property is found; a missing property is logged and
        /// leaves the resolver unbound.
        /// </summary>
        public void Bind()
        {
            Type objectType = sourceObject.GetType();
            // GetRuntimeProperty sees properties declared on the runtime type and inherited ones.
            PropertyInfo foundProperty = objectType.GetRuntimeProperty(propertyName);
            if (foundProperty == null)
            {
                log.LogErrorSource("Can't Bind a SourceObjectResolver for Object {0} and Property {1} because the property wasn't found!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return;
            }
            isBound = true;
            propertyGetMethod = foundProperty.GetMethod;
            propertySetMethod = foundProperty.SetMethod;
            propertyBound = foundProperty;

            log.LogWarningSource("You are binding to a non notifying object {0} with property name {1}, you will not get notifications from it", LogDomainType.CaldaTra, sourceObject, propertyName);
        }


        public void Unbind()
        {
            // Only the flag is cleared; the cached accessors stay and are replaced by the next
            // successful Bind.
            isBound = false;
        }
    }
}
