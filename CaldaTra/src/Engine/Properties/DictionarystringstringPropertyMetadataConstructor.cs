/*
 * Produces PropertyMetadata<Dictionary<string, string>> for string-to-string map properties,
 * copying the descriptive arguments of Construct into it unchanged.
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
    public class DictionarystringstringPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Each call creates new metadata. defaultValue is passed as object, so this method
            // neither copies nor checks any dictionary it may hold.
            return new PropertyMetadata<Dictionary<string, string>>(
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
