/*
 * Supplies typed metadata for List<PrefabPropertyModification> properties through the shared
 * constructor interface, using a single stateless Construct method.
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
    public class ListPrefabPropertyModificationPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Every call returns a new PropertyMetadata<List<PrefabPropertyModification>> built
            // from the arguments in signature order. defaultValue is handed on as object, with no
            // cast here.
            return new PropertyMetadata<List<PrefabPropertyModification>>(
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
