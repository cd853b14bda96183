/*
 * Shows the model's textures as a horizontal row of buttons, led by a "New" button, and rebuilds
 * the whole row whenever the model raises TexturesChanged. "New" calls the model's create method,
 * which rescans and so triggers another rebuild. Clicking a texture activates a new screen, sets
 * its DataContext to a LoadSpriteEditorArgs holding that texture and the game provider, then
 * transitions to it.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;

namespace PocketGameDeveloper.src.UI.Screens.SpriteViewingScreen
{
    public class SpriteViewingPanel : UIControl
    {
        private SpriteViewingModel model;

        private StackPanel gameButtonStack;

        /// <summary>
        /// Only the base control is set up here; the model and the button row stay unset.
        /// </summary>
        public SpriteViewingPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public SpriteViewingPanel(SpriteViewingModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            gameButtonStack = new StackPanel(systemProvider);
            gameButtonStack.Direction = StackPanelDirection.Horizontal;
            gameButtonStack.Height = 0.2f;
            AddChild(gameButtonStack);

            this.model.TexturesChanged += Model_TexturesChanged;
            // Builds the row once straight away, because a TexturesChanged raised before this
            // subscription is not replayed.
            updateUIForNewTextures();
        }

        private void Model_TexturesChanged(object sender, EventArgs e)
        {
            updateUIForNewTextures();
        }

        private void updateUIForNewTextures()
        {
            // Clearing first drops the old buttons together with the click handlers that were
            // attached to them.
            gameButtonStack.Children.Clear();
            // first button is always the new one for now
            var button = new Button(systemProvider);
            // Every button, including "New", uses the FillThird width type.
            button.WidthType = DimensionType.FillThird;
            button.UIStyleVariant = 3;
            button.ButtonClicked += NewImageButton_ButtonClicked;
            var text = new TextBlock(systemProvider);
            text.Text = "New";
            button.AddChild(text);
            gameButtonStack.AddChild(button);

            // then the rest
            foreach (var textureHandle in model.AllTextures)
            {
                var imgButton = new Button(systemProvider);
                imgButton.WidthType = DimensionType.FillThird;
                imgButton.UIStyleVariant = 3;
                imgButton.ButtonClicked += ImgButton_ButtonClicked;
                var img = new ImagePanel(textureHandle, systemProvider);
                imgButton.AddChild(img);
                gameButtonStack.AddChild(imgButton);
            }
        }

        private void ImgButton_ButtonClicked(object sender, EventArgs e)
        {
            // Relies on the image panel being the clicked button's first child, as
            // updateUIForNewTextures adds it. Both as-casts yield null if that is not the case.
            var imgButton = (sender as Button).Children[0] as ImagePanel;
            var loadedTexture = imgButton.Image;
            // The DataContext is set before TransitionTo, so the new screen already has the
            // texture and game provider when the transition happens.
            var toScreen = base.ScreenManager.Ref.ActivateNewScreen();
            toScreen.Ref.DataContext = new LoadSpriteEditorArgs(loadedTexture, model.ThisGameProvider);
            base.ScreenManager.Ref.TransitionTo(toScreen);
        }

        private void NewImageButton_ButtonClicked(object sender, EventArgs e)
        {
            model.UI_Response_CreateTexture(sender, e);
        }
    }

    /// <summary>
    /// Carries the texture to open and the game provider it belongs to, as the data context of the
    /// screen reached by clicking a texture.
    /// </summary>
    public class LoadSpriteEditorArgs : EventArgs
    {
        public ObjectHandle<STexture> TextureToLoad { get; set; }
        public ISystemProvider LoadedGame { get; set; }

        public LoadSpriteEditorArgs(ObjectHandle<STexture> textureToLoad, ISystemProvider loadedGame)
        {
            this.TextureToLoad = textureToLoad;
            this.LoadedGame = loadedGame;
        }
    }
}
