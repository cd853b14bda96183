/*
 * Lets code that holds only the IPropertyMetadataConstructor interface create metadata typed to
 * StackPanelDirection. Construct is stateless, so one instance can be reused for any number of
 * properties.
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
using CaldaTra.UI.Widgets.Containers;

namespace CaldaTra.Engine.Properties
{
    /// <summary>
    /// Builds metadata for properties of type StackPanelDirection. That name comes from the
    /// CaldaTra.UI.Widgets.Containers import in this file.
    /// </summary>
    public class StackPanelDirectionPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // Arguments are forwarded in signature order into a new
            // PropertyMetadata<StackPanelDirection>. defaultValue keeps its object type here and
            // is not converted.
            return new PropertyMetadata<StackPanelDirection>(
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
