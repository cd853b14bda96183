/*
 * Builds metadata for properties that hold a HashSet<string>, taken from the
 * System.Collections.Generic import. Construct forwards its arguments into
 * PropertyMetadata<HashSet<string>>.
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
using System.Collections.Generic;

namespace CaldaTra.Engine.Properties
{
    public class HashSetstringPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Each call returns a new metadata object as the non-generic base. The default set
            // arrives as object and is not copied or cast in this method.
            return new PropertyMetadata<HashSet<string>>(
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
