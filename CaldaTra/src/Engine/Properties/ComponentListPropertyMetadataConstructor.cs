/*
 * Lets callers that know only the IPropertyMetadataConstructor interface obtain metadata typed to
 * ComponentList. Construct keeps no state, so one instance can serve any number of properties.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Graphics;
using CaldaTra.UI;
using CaldaTra.Engine.Physics;
using CaldaTra.Structures;

namespace CaldaTra.Engine.Properties
{
    /// <summary>
    /// Builds metadata for properties of type ComponentList. That name resolves through this file's
    /// imports, which include CaldaTra.Structures.
    /// </summary>
    public class ComponentListPropertyMetadataConstructor : IPropertyMetadataConstructor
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
			IAnalyticsSystem analytics)
        {
            // Returns a fresh PropertyMetadata<ComponentList> on every call, which the caller sees
            // as plain PropertyMetadata. defaultValue is handed on as object and is not converted
            // in this method.
            return new PropertyMetadata<ComponentList>(
                    name,
                    category,
                    description,
                    propertyId,
                    isSerialized,
                    inheritancePropertyName,
                    isTransient,
                    defaultValue);
        }
    }
}
