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

namespace CaldaTra.Engine.Properties
{
    /// <summary>
    /// Builds metadata for properties of type RenderTransform. The value type is fixed here rather
    /// than passed in by the caller.
    /// </summary>
    public class RenderTransformPropertyMetadataConstructor : IPropertyMetadataConstructor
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
            // The arguments keep their order. defaultValue stays an object, and this method makes
            // no check that it is a RenderTransform.
            return new PropertyMetadata<RenderTransform>(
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
