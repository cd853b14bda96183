using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Binding
{
    /// <summary>
    /// Helper class to determine what source object resolver should be used for the provided source.
    /// </summary>
    public static class SourceObjectResolverHelper
    {
        /// <summary>
        /// BaseObject is checked first, so an object that is both a BaseObject and a notifier gets
        /// the BaseObject resolver. Null matches neither check and becomes DumbObject.
        /// </summary>
        public static BindingSourceObjectClassType DetermineSourceObjectClassType(object source)
        {
            BindingSourceObjectClassType sourceType = BindingSourceObjectClassType.DumbObject;

            if (source is Referencing.BaseObject)
            {
                sourceType = BindingSourceObjectClassType.BaseObject;
            }
            else
            if (source is ISimplePropertyChangeNotifier)
            {
                sourceType = BindingSourceObjectClassType.NotifierObject;
            }
            else
            {
                sourceType = BindingSourceObjectClassType.DumbObject;
            }

            return sourceType;
        }

        /// <summary>
        /// Constructs a source object resolver based on the given parameters.
        /// </summary>
        /// <param name="sourceObject">source object of object to bind to</param>
        /// <param name="propertyName">property name of the value to resolve</param>
        /// <param name="sourceType">The type of source class</param>
        /// <param name="systemProvider">The system provider to use</param>
        /// <returns></returns>
        public static ISourceObjectResolver ConstructSourceResolver(object sourceObject, string propertyName, BindingSourceObjectClassType sourceType, ISystemProvider systemProvider)
        {
            // A path of "." binds to the object itself, whatever its class type. A null path
            // throws here.
            if (propertyName.Equals("."))
            {
                // Context object.
                return new SourceObjectResolverDotContextObject(sourceObject, propertyName, systemProvider);
            }
            else
            {
                switch (sourceType)
                {
                    case BindingSourceObjectClassType.BaseObject:
                        return new SourceObjectResolverBaseObject((Referencing.BaseObject)sourceObject, propertyName, systemProvider);

                    case BindingSourceObjectClassType.NotifierObject:
                        return new SourceObjectResolverNotifierObject((ISimplePropertyChangeNotifier)sourceObject, propertyName, systemProvider);

                    case BindingSourceObjectClassType.DumbObject:
                        return new SourceObjectResolverDumbObject(sourceObject, propertyName, systemProvider);

                    // Only reached for values outside the three known class types.
                    default:
                        throw new NotSupportedException(string.Format("Binding source class type {0} is not supported", sourceType));
                }
            }
        }
    }
}
