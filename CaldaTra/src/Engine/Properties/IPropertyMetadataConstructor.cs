/*
 * Contract for building a PropertyMetadata from a name, category, description, numeric id,
 * serialized and transient flags, an inheritance property name, a default value and an analytics
 * system.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Properties
{
    public interface IPropertyMetadataConstructor
    {
        public PropertyMetadata Construct(
            string name,
            string category,
            string description,
            long propertyId,
            bool isSerialized,
            string inheritancePropertyName,
            bool isTransient,
            object defaultValue,
            IAnalyticsSystem analytics);
    }
}
