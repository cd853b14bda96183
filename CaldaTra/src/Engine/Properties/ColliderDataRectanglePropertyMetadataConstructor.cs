/*
 * Supplies metadata for properties holding a ColliderDataRectangle. Construct wraps the name,
 * category, description, id, serialization and transient flags, inheritance name and default value
 * in a PropertyMetadata<ColliderDataRectangle>.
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
    public class ColliderDataRectanglePropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // The typed result is returned through the non-generic PropertyMetadata, so callers
            // holding only the interface still receive metadata tied to this type.
            return new PropertyMetadata<ColliderDataRectangle>(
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
