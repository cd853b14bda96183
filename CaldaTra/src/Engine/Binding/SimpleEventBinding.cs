/*
 * Connects a named event on a source object to a named method on a target object at run time
 * through reflection, and can later detach it. The names are held first; Bind resolves them
 * against the runtime types, builds a delegate of the event's handler type over the target and
 * subscribes it, while Unbind removes exactly that delegate and drops the references. A null
 * object or a missing event or method is logged and leaves IsBound false instead of throwing. The
 * binding can also be turned into a serializable surrogate.
 */
using System;
using System.Linq;
using System.Reflection;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Binding
{
    public class SimpleEventBinding : ISerializableTransformSource<SurrogateSimpleEventBinding>
    {
        public string TargetMethodName { get; private set; }
        public string SourceEventName { get; private set; }
        public object TargetObject { get; private set; }
        public object SourceObject { get; private set; }
        public Delegate BoundDelegate { get; private set; }
        public EventInfo SourceEventInfo { get; private set; }
        public bool IsBound { get; private set; }

        private ISystemProvider systemProvider;
        private ILogSystem log;

        /// <summary>
        /// Leaves both names unset; the logger is fetched once here and reused by every failure
        /// path in Bind.
        /// </summary>
        public SimpleEventBinding(ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();
        }

        public SimpleEventBinding(string targetMethodName, string sourceEventName, ISystemProvider systemProvider)
            : this(systemProvider)
        {
            this.TargetMethodName = targetMethodName;
            this.SourceEventName = sourceEventName;
        }
        
        /// <summary>
        /// Bind does not call Unbind first, so binding again while bound attaches a second handler
        /// and replaces the stored one, and Unbind then removes only the newer.
        /// </summary>
        public void Bind(object sourceObject, object targetObject)
        {
            if (sourceObject == null)
            {
                this.IsBound = false;
                // The source type is logged as the text null, while the target side still reports
                // its type when present.
                log.LogErrorSource("Unable to bind event since source is null. SourceType: {0} SourceName: {1} TargetType: {2}  TargetName: {3}", LogDomainType.CaldaTra, "null", SourceEventName, targetObject == null ? "null" : targetObject.GetType().ToString(), TargetMethodName);
                return;
            }
            if (targetObject == null)
            {
                this.IsBound = false;
                log.LogErrorSource("Unable to bind event since target is null. SourceType: {0} SourceName: {1} TargetType: {2}  TargetName: {3}", LogDomainType.CaldaTra, sourceObject == null ? "null" : sourceObject.GetType().ToString(), SourceEventName, "null", TargetMethodName);
                return;
            }
            
            Type sourceType = sourceObject.GetType();
            Type targetType = targetObject.GetType();

            EventInfo foundEvent = sourceType.GetRuntimeEvent(SourceEventName);
            if(foundEvent == null)
            {
                this.IsBound = false;
                log.LogErrorSource("Unable to bind event since source event wasn't found. SourceType: {0} SourceName: {1} TargetType: {2}  TargetName: {3}", LogDomainType.CaldaTra, sourceType.ToString(), SourceEventName, targetType.ToString(), TargetMethodName);
                return;
            }
            var targetObjMethods = targetType.GetRuntimeMethods();

            // GetRuntimeMethods includes non-public and inherited methods, and the first whose
            // name matches wins, so with overloads the choice follows reflection order, not the
            // event signature.
            MethodInfo foundMethod = targetObjMethods.FirstOrDefault(method => method.Name.Equals(TargetMethodName));
            if (foundMethod == null)
            {
                this.IsBound = false;
                log.LogErrorSource("Unable to bind event since target method wasn't found. SourceType: {0} SourceName: {1} TargetType: {2}  TargetName: {3}", LogDomainType.CaldaTra, sourceType.ToString(), SourceEventName, targetType.ToString(), TargetMethodName);
                return;
            }

            this.IsBound = true;
            this.SourceObject = sourceObject;
            this.TargetObject = targetObject;
            SourceEventInfo = foundEvent;
            // CreateDelegate throws ArgumentException when the method's parameters or return type
            // do not fit EventHandlerType, e.g. a parameterless method for an EventHandler event.
            BoundDelegate = foundMethod.CreateDelegate(SourceEventInfo.EventHandlerType, targetObject);
            // The exact delegate instance is kept because RemoveEventHandler in Unbind needs an
            // equal delegate to detach it.
            SourceEventInfo.AddEventHandler(sourceObject, BoundDelegate);
        }

        public void Unbind()
        {
            // Unbinding twice, or before any successful Bind, does nothing.
            if(!this.IsBound)
            {
                return;
            }

            SourceEventInfo.RemoveEventHandler(SourceObject, BoundDelegate);
            // Clearing the references means a detached binding no longer holds the source or
            // target.
            BoundDelegate = null;
            SourceEventInfo = null;
            SourceObject = null;
            TargetObject = null;
            this.IsBound = false;
        }

        public SurrogateSimpleEventBinding TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateSimpleEventBinding(this, serializationContext);
        }

        /// <summary>
        /// Untyped interface entry point; it forwards to the typed version so both produce the same
        /// surrogate.
        /// </summary>
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return this.TransformToSerializableTyped(serializationContext);
        }
    }
}
