/*
 * Provides PropertyMetadata<HorizontalAlignment> through the IPropertyMetadataConstructor
 * interface. Callers can therefore build typed metadata for horizontal alignment properties
 * without a generic parameter of their own.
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
    public class HorizontalAlignmentPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // The eight descriptive values are forwarded in signature order. This class holds no
            // checks and no state.
            return new PropertyMetadata<HorizontalAlignment>(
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
