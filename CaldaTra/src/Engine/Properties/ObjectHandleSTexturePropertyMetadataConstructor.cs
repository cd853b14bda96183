/*
 * Creates metadata for ObjectHandle<STexture> properties. Unlike most neighbouring constructors,
 * this file imports CaldaTra.UI.UIRendering rather than CaldaTra.UI, and STexture resolves through
 * these imports.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Graphics;
using CaldaTra.UI.UIRendering;
using CaldaTra.Engine.Physics;

namespace CaldaTra.Engine.Properties
{
    public class ObjectHandleSTexturePropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // The descriptive arguments are passed on in signature order, and the typed result is
            // returned as the non-generic base.
            return new PropertyMetadata<ObjectHandle<STexture>>(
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
