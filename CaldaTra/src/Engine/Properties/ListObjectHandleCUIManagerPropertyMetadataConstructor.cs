/*
 * Builds metadata for properties holding a List of ObjectHandle<CUIManager>. Construct passes its
 * descriptive arguments straight into PropertyMetadata of that list type.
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
    public class ListObjectHandleCUIManagerPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // List comes from the System.Collections.Generic import. The new metadata is returned
            // as plain PropertyMetadata, and any default list passes through as an object
            // reference.
            return new PropertyMetadata<List<ObjectHandle<CUIManager>>>(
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
