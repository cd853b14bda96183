using Microsoft.Xna.Framework;
using CaldaTra.Engine.Structures;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Reflection;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Graphics;
using CaldaTra.Graphics;
using CaldaTra.Graphics.Rendering;
using CaldaTra.Graphics.Modelling;
using CaldaTra.Platforms.Iphone;
using CaldaTra.Platforms.Windows;
using CaldaTra.UI;
using Platforms.Windows;
using CaldaTra.Engine.Physics;
using CaldaTra.AI;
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
            // The arguments keep their order. defaultValue is passed as an object, and this method
            // does not check it against AspectRatioFillOptions.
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
