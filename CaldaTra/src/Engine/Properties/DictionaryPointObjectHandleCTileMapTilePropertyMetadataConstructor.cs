/*
 * Builds metadata for properties whose value is a Dictionary keyed by Point with
 * ObjectHandle<CTileMapTile> values. Construct forwards its descriptive arguments into a
 * PropertyMetadata of that dictionary type.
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
    public class DictionaryPointObjectHandleCTileMapTilePropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Point resolves through the Microsoft.Xna.Framework import and Dictionary through
            // System.Collections.Generic. The result is returned as non-generic PropertyMetadata.
            return new PropertyMetadata<Dictionary<Point, ObjectHandle<CTileMapTile>>>(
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
