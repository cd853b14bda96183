/*
 * Maps PaddingMarginType onto the shared metadata constructor interface. Construct wraps the
 * descriptive arguments in PropertyMetadata<PaddingMarginType>.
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
    public class PaddingMarginTypePropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Nothing is validated or cached here. Each call yields new metadata, returned as the
            // non-generic PropertyMetadata base.
            return new PropertyMetadata<PaddingMarginType>(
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
