/*
 * Resolves the binding source to the context object itself rather than to a member of it: GetValue
 * returns the object handed to the constructor, and the property name appears only in log
 * messages. Bind and Unbind just toggle the flag that gates GetValue and SetValue. The shown code
 * never raises SourceValueChanged, and the object is fixed at construction, so a different context
 * needs a new resolver.
 */
using System;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Binding
{
    public class SourceObjectResolverDotContextObject : ISourceObjectResolver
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


        public SourceObjectResolverDotContextObject(object sourceObject, string propertyName, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();

            this.sourceObject = sourceObject;
            this.propertyName = propertyName;
        }

        public Type GetValueType()
        {
            // Reports the object's runtime type whether bound or not; a null context object throws
            // NullReferenceException here.
            return sourceObject.GetType();
        }

        public object GetValue()
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't GetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return null;
            }

            return sourceObject;
        }

        public void SetValue(object valueToSet)
        {
            if (!isBound)
            {
                log.LogErrorSource("Can't SetValue on a SourceObjectResolver for Object {0} and Property {1} because it hasn't been bound!", LogDomainType.CaldaTra, sourceObject, propertyName);
                return;
            }

            // Even when bound, nothing is written; the call only logs.
            log.LogErrorSource("Can't set value of the DotContext {0} object, change the context instead", LogDomainType.CaldaTra, sourceObject);
        }

        public void Bind()
        {
            isBound = true;
        }

        public void Unbind()
        {
            isBound = false;
        }
    }
}
