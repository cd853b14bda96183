/*
 * Creates metadata for ObjectHandle<UITheme> properties. UITheme resolves through this file's
 * imports, which include CaldaTra.UI.UIRendering.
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
    public class ObjectHandleUIThemePropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // A new PropertyMetadata of the handle type is built from the arguments in signature
            // order and returned as the base type. defaultValue passes through as object.
            return new PropertyMetadata<ObjectHandle<UITheme>>(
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
