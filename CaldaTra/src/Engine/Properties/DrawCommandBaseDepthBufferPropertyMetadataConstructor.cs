/*
 * Supplies typed metadata for DepthBuffer properties. One stateless Construct call wraps the
 * descriptive arguments in PropertyMetadata<DepthBuffer>.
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
using static CaldaTra.Graphics.DrawCommandBase;

namespace CaldaTra.Engine.Properties
{
    public class DrawCommandBaseDepthBufferPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // DepthBuffer is named without a prefix, relying on this file's imports, which add the
            // nested types of DrawCommandBase through using static. The result is returned as
            // plain PropertyMetadata.
            return new PropertyMetadata<DepthBuffer>(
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
