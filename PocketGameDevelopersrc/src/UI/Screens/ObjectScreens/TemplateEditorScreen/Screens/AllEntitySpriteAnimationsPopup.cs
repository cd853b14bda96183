/*
 * Builds a popup that lists the data context's Animations, each as a button with a looping preview
 * and the animation's name. The popup is the flow panel's item template, so every entry is built
 * in ConstructForData. There the name is read once from the SpriteAnimationImageModel, while the
 * preview is bound to its AnimationToPlay. Press and click events are bound by name, and
 * RootButton_ButtonClicked matches the method in AllEntitySpriteAnimationsPopupVM that returns the
 * chosen animation.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class AllEntitySpriteAnimationsPopup : UIControl, IUITemplateSelector
    {
        IAssetCacheSystem assetCache;
        IAssetCacheSystem loadedGameassetCache;
        public AllEntitySpriteAnimationsPopup(ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ConstructUI();
        }

        private void ConstructUI()
        {
            UIStyleVariant = 1;
            TextBlock Title = new TextBlock(systemProvider);
            Title.X = 0.2f;
            Title.Y = 0.01f;
            Title.AddBinding(new DataBinding("UITextBlockText", "SelectionTitle", systemProvider));
            Title.Width = 0.6f;
            AddChild(Title);




            ScrollPanel SelectList = new ScrollPanel(systemProvider);
            SelectList.VerticalScrollEnabled = true;
            SelectList.Y = 0.1f;
            SelectList.X = 0.1f;
            // The list fills the space under the title: Y 0.1 plus height 0.9 reaches the bottom
            // edge, and X 0.1 with width 0.8 leaves equal side margins.
            SelectList.Height = 0.9f;
            SelectList.Width = 0.8f;
            AddChild(SelectList);

            FlowPanel Flow = new FlowPanel(systemProvider);
            Flow.VerticalFlowSpacing = .01f;
            Flow.HorizontalFlowSpacing = .01f;
            Flow.X = 0.1f;
            // Each element of the data context's Animations becomes one entry, built by
            // ConstructForData below.
            Flow.AddBinding(new DataBinding("ItemsSource", "Animations", systemProvider));
            Flow.ItemsSourceTemplate = this;
            Flow.HeightType = DimensionType.INHERIT;
            SelectList.AddChild(Flow);

            ExitButton ExitButton = new ExitButton(systemProvider);
            AddChild(ExitButton);
        }



        public UIControl ConstructForData(object dataContext, UIControl parent)
        {


            Button button = new Button(systemProvider);
            SpriteAnimationAnimatedImagePanel panel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            panel.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation", "AnimationToPlay", systemProvider));



            // X 0.1 with width 0.8 centres the preview horizontally; its Y is left unset.
            panel.Width = .80f;
            panel.Height = .80f;
            panel.X = 0.1f;

            TextBlock Name = new TextBlock(systemProvider);
            // The name is set once from the model rather than bound like the preview. The cast
            // throws if the item is not a SpriteAnimationImageModel.
            Name.Text = ((SpriteAnimationImageModel)dataContext).AnimationName;
            Name.TextVerticalJustfication = VerticalAlignment.Center;
            Name.X = 0.05f;
            button.AddChild(Name);

            button.AddChild(panel);
            button.Width = .20f;
            button.Height = .25f;
            button.UIStyleVariant = 3;

            button.AddEventBinding(new SimpleEventBinding("RootButton_ButtonPressed", "ButtonPressed", systemProvider));
            // RootButton_ButtonClicked is the handler name that AllEntitySpriteAnimationsPopupVM
            // defines; it stores the picked animation in the intent and transitions back.
            button.AddEventBinding(new SimpleEventBinding("RootButton_ButtonClicked", "ButtonClicked", systemProvider));

            return button;

        }

        /// <summary>
        /// Pairs the selected entry control with the transition intent that is to be handed back.
        /// </summary>
        public class SpriteSelectedEventArgs : EventArgs
        {
            public UIControl SelectedUIControl { get; private set; }
            public TransitionIntent IntentToReturn { get; private set; }

            public SpriteSelectedEventArgs(UIControl selectedUIControl, TransitionIntent intentToReturn)
            {
                SelectedUIControl = selectedUIControl;
                IntentToReturn = intentToReturn;
            }
        }
    }
}
