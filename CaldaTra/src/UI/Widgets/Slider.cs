/*
 * Extends the progress bar with an extra, unstyled child element as a handle. The base constructor
 * first builds the fill container. This private CreateUI, which does not replace the base one,
 * then adds the handle after it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using Property = CaldaTra.Engine.Properties.Property;
using CaldaTra.Structures;
using CaldaTra.Graphics;

namespace CaldaTra.UI.Widgets
{
    public class Slider : ProgressBar
    {
        private UIControl sliderHandle;

        public Slider(ISystemProvider systemProvider) : base(systemProvider)
        {
            CreateUI();
        }
        private void CreateUI()
        {
            sliderHandle = new UIControl(systemProvider);

            AddChild(sliderHandle);
        }
    }
}
