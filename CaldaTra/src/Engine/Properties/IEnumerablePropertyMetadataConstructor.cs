/*
 * Builds metadata for properties typed as the non-generic IEnumerable from System.Collections, so
 * any enumerable value fits the declared type.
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
using System.Collections;

namespace CaldaTra.Engine.Properties
{
    public class IEnumerablePropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Construct wraps its arguments in PropertyMetadata<IEnumerable> and returns it as the
            // base type. The element type of such a property is not recorded here.
            return new PropertyMetadata<IEnumerable>(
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
