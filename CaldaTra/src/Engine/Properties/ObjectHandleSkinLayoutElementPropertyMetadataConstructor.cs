/*
 * Builds metadata for properties that hold an ObjectHandle<SkinLayoutElement>, a name resolved
 * through imports that include CaldaTra.UI.UIRendering.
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
    public class ObjectHandleSkinLayoutElementPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Construct creates a fresh PropertyMetadata<ObjectHandle<SkinLayoutElement>> on each
            // call and returns it through the base type. defaultValue is forwarded as object, with
            // no cast or check in this method.
            return new PropertyMetadata<ObjectHandle<SkinLayoutElement>>(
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
