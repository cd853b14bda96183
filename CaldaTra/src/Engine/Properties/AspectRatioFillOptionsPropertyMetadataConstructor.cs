/*
 * Lets code that works through IPropertyMetadataConstructor create metadata typed to
 * AspectRatioFillOptions without naming the type itself. The single Construct call does all the
 * work and keeps no state between calls.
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
using CaldaTra.UI.Widgets;

namespace CaldaTra.Engine.Properties
{
    /// <summary>
    /// Builds metadata for properties of type AspectRatioFillOptions. That name comes from the
    /// CaldaTra.UI.Widgets import in this file.
    /// </summary>
    public class AspectRatioFillOptionsPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // name, category, description, propertyId, isSerialized, inheritancePropertyName,
            // isTransient and defaultValue go to the generic constructor in the same order.
            // defaultValue is passed on as object, with no cast here.
            return new PropertyMetadata<AspectRatioFillOptions>(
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
