/*
 * Lets an event handler be stored as a target handle, a method name and an optional event-args
 * type, then rebuilt as a live delegate later. The handler-based constructor keeps the delegate it
 * is given. The name-based constructor calls Resolve at once if the handle is already valid.
 * Otherwise it waits for the handle's BaseReferenceChanged to report a non-null target. Resolve
 * uses reflection to find the method on the referenced asset and binds it. Invoke forwards to that
 * delegate, and equality compares target, name and args type.
 */
using System;
using System.Reflection;

using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Properties {
    // Magic Events conform to C# Events but can be placed on disk and resolved after loading.
    public class MagicEvent : ISerializableTransformSource<SurrogateMagicEvent> {

        public ObjectHandle TargetObject { get; private set; }
        public string MethodName { get; private set; }
        /// <summary>
        /// Null means a plain EventHandler taking EventArgs; otherwise Resolve treats this as the T
        /// of EventHandler&lt;T&gt;.
        /// </summary>
        public Type EventHandlerType { get; private set; }

        /// <summary>
        /// Stays null for the name-based constructor until Resolve runs, so Invoke before then has
        /// nothing to call.
        /// </summary>
        public EventHandler MethodToCall { get; private set; }

        public MagicEvent(ObjectHandle targetObject, EventHandler handler, Type handlerType) {
            TargetObject = targetObject;
            // Only the name is stored for serialization; the target comes from targetObject, not
            // from the delegate's own target.
            MethodName = handler.GetMethodInfo().Name;
            MethodToCall = handler;
            EventHandlerType = handlerType;
        }

        public MagicEvent(ObjectHandle targetObject, string methodName, Type eventHandlerType) {
            TargetObject = targetObject;
            MethodName = methodName;
            EventHandlerType = eventHandlerType;

            if (!TargetObject.ReferenceIsValid) {
                // If the reference isn't valid yet, we wait until it gets all the base data for the surrogate. The ability to resolve references means serialization can be weighted a little less on loading.
                TargetObject.BaseReferenceChanged += TargetObject_BaseReferenceChanged;
            }
            else {
                // Otherwise, we can try to resolve right away
                Resolve();
            }
        }

        private void TargetObject_BaseReferenceChanged(object sender, ReferenceChangedEventArgs e) {
            // The reference issue is resolved, so we can go ahead and resolve the methods.
            if (e.BaseNewValue != null) {
                Resolve();
                // Unsubscribing after the first non-null reference means the method is bound once;
                // later reference swaps do not rebind it.
                TargetObject.BaseReferenceChanged -= TargetObject_BaseReferenceChanged;
            }
        }

        public void Invoke(object sender, EventArgs e) {
            MethodToCall.Invoke(sender, e);
        }

        public void Resolve() {
            ISerializableReferenceAsset oi = TargetObject.BaseRef;

            // With EventHandlerType null this looks for a public MethodName(object, EventArgs);
            // with a type X it looks for MethodName(object, X).
            MethodInfo oiMethod = oi.GetType().GetRuntimeMethod(MethodName, new Type[] { typeof(object), EventHandlerType == null ? typeof(EventArgs) : EventHandlerType });
            Type eventType = typeof(EventHandler);
            if (EventHandlerType != null) {
                eventType = typeof(EventHandler<>);
                eventType = eventType.MakeGenericType(EventHandlerType);
            }
            // The delegate is bound to oi as its instance, so calls run against the resolved
            // asset.
            Delegate resolved = oiMethod.CreateDelegate(eventType, oi);
            // An EventHandler<X> delegate can't be cast to EventHandler, so it is wrapped in a
            // lambda using DynamicInvoke; the args passed at call time must then be an X.
            MethodToCall = resolved as EventHandler ?? new EventHandler((sender, args) => resolved.DynamicInvoke(sender, args));
        }

        public override bool Equals(object obj) {
            MagicEvent other = obj as MagicEvent;
            if (other == null) {
                return false;
            }
            // Two null args types count as equal; exactly one null makes the events unequal.
            if (other.EventHandlerType == null || EventHandlerType == null) {
                if (EventHandlerType != null || other.EventHandlerType != null) {
                    return false;
                }
            }
            else {
                if (!EventHandlerType.Equals(other.EventHandlerType)) {
                    return false;
                }
            }
            return TargetObject.Equals(other.TargetObject) && MethodName.Equals(other.MethodName);
        }

        public override int GetHashCode() {
            // Built from the same three fields Equals compares, so equal events hash alike.
            return 17 ^ TargetObject.GetHashCode() ^ MethodName.GetHashCode() ^ (EventHandlerType == null ? 0 : EventHandlerType.GetHashCode());
        }


        public SurrogateMagicEvent TransformToSerializableTyped(StraySerializationContext serializationContext) {
            return new SurrogateMagicEvent(this, serializationContext);
        }
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext) {
            return TransformToSerializableTyped(serializationContext);
        }
    }
}
