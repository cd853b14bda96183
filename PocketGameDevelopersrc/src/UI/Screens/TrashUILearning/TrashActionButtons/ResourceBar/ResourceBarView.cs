/*
 * Draws a labelled resource bar with three parts: a fill whose width is bound to HealthPercentage,
 * a fixed name label, and a bound "current / max" text. The bindings name properties of
 * ResourceBarViewModel. TrashScreen1 supplies that model as DataContext, in addition to passing it
 * to the constructor.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.ResourceBar
{
    /// <summary>
    /// Change the skin of the  UIControl ResourceBar.
    /// use Vm Object data to populate lables ect.
    /// </summary>
    public class ResourceBarView : UIControl, IUITemplateSelector
    {
        public TextBlock ResourceName;
        public TextBlock ResourceInt;

        public UIControl ResourceBar;

        private ResourceBarViewModel Model { get; set; }



        public ResourceBarView(ResourceBarViewModel model, ISystemProvider systemProvider)
            : base(systemProvider)
        {
            BackgroundSkinColor = Color.Black;

            Model = model;


            // Health
            // resource
            ResourceBar = new UIControl(systemProvider);
            ResourceBar.UIStyleVariant = 1;
            ResourceBar.AddBinding(new DataBinding("UIWidth", "HealthPercentage", systemProvider));

            AddChild(ResourceBar);

            ResourceName = new TextBlock(systemProvider);
            // The name is copied once, at construction, rather than bound. A later change to the
            // model's ResourceName is therefore not shown.
            ResourceName.Text = Model.ResourceName;
            AddChild(ResourceName);

            ResourceInt = new TextBlock(systemProvider);
            ResourceInt.AddBinding(new DataBinding("UITextBlockText", "ResourceCurrentcomparedToMax", systemProvider));

            // Health Text
            AddChild(ResourceInt);

        }


        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // Returns the same bar control for every data item rather than building a new one.
            return ResourceBar;
        }
    }
}
