/*
 * Creates metadata for properties whose value is an ISystemProvider, wrapping the descriptive
 * arguments from Construct in PropertyMetadata<ISystemProvider>.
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

namespace CaldaTra.Engine.Properties
{
    public class ISystemProviderPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // The result is returned through the non-generic PropertyMetadata, so interface-based
            // callers never handle the concrete type. A fresh instance is made on every call.
            return new PropertyMetadata<ISystemProvider>(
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
