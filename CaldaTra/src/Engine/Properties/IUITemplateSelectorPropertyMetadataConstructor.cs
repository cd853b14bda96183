/*
 * Gives the IPropertyMetadataConstructor contract a version for IUITemplateSelector values.
 * Construct builds PropertyMetadata<IUITemplateSelector> from its descriptive arguments and keeps
 * no state.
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
    public class IUITemplateSelectorPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Arguments are forwarded in signature order, with defaultValue still typed as object.
            // The typed metadata is returned as the non-generic base.
            return new PropertyMetadata<IUITemplateSelector>(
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
