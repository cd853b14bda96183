/*
 * Builds the animation options screen as a fixed tree of widgets and leaves the editing work to
 * AnimationOptionsVM. Its buttons raise events bound by name to that VM's handlers, and three
 * display widgets bind to its AnimationName, CalculatedFPS and AnimationToPlay properties.
 * CreateUI runs once from the constructor, after the asset cache has been fetched, because it
 * loads the button icons from that cache. When the screen is entered, the incoming intent is
 * handed to the exit button so that closing returns it to the opener.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Net.Http.Headers;
using Color = Microsoft.Xna.Framework.Color;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites
{
    public class AnimationOptionsScreen : UIControl
    {
        IAssetCacheSystem assetCache;

        StackPanel animationSpeedEditorStack;

        SpriteAnimationAnimatedImagePanel previewimagePanel;
        TextBlock animationSpeedValue;

        TextBlock selectedAnimationNameValue;

        ExitButton exitButton;

        public AnimationOptionsScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            // CreateUI must come after the assetCache assignment, since it loads the edit-text,
            // minus and plus icons through it.
            CreateUI();
        }

        void CreateUI()
        {
            UIControl control = new(systemProvider);
            // X 0.05 plus Width 0.9 leaves 0.05 on the right (0.05 + 0.9 + 0.05 = 1), and Y 0.025
            // with Height 0.95 does the same vertically, so the content panel sits centred.
            control.Width = 0.9f;
            control.Height = 0.95f;
            control.X = 0.05f;
            control.Y = 0.025f;
            control.UIStyleVariant = 1;
            AddChild(control);

            //header panel::
            StackPanel headerPanel = new(systemProvider);
            headerPanel.X = 0.8f;
            headerPanel.Y = 0.01f;
            headerPanel.Width = 0.3f;
            headerPanel.Height = 0.1f;
            headerPanel.StackSpacing = 0.02f;
            control.AddChild(headerPanel);

            Button renameButton = new(systemProvider);
            renameButton.Width = 0.3f;
            // The rename click is bound to AnimationOptionsVM.RenameButton_ButtonClicked; nameof
            // ties this string to that method, so renaming the method there is caught at compile
            // time.
            renameButton.AddEventBinding(new SimpleEventBinding(nameof(AnimationOptionsVM.RenameButton_ButtonClicked), nameof(Button.ButtonClicked), systemProvider));

            TextBlock textBlock4 = new TextBlock(systemProvider);
            textBlock4.Text = "Rename";
            textBlock4.X = 0.5f;
            textBlock4.TextVerticalJustfication = VerticalAlignment.Center;

            headerPanel.AddChild(renameButton);

            // The edit-text icon is loaded by special name and becomes the rename button's only
            // child.
            ObjectHandle<SpriteImage> playButtonEmblem = assetCache.LoadAssetBySpecialName<SpriteImage>("lvlTool_editText");
            SpriteImagePanel playButtonEmblemImagePanel = new(playButtonEmblem, systemProvider);
            playButtonEmblemImagePanel.Width = 0.9f;
            playButtonEmblemImagePanel.X = 0.05f;
            playButtonEmblemImagePanel.Y = 0.05f;
            renameButton.AddChild(playButtonEmblemImagePanel);

            StackPanel animationOptionsPanel = new(systemProvider);
            animationOptionsPanel.Width = 0.5f;
            animationOptionsPanel.Height = 0.65f;
            animationOptionsPanel.X = 0.475f;
            animationOptionsPanel.Y = 0.15f;
            animationOptionsPanel.UIStyleVariant = 1;
            // The vertical direction stacks the name row above the speed row, in the order they
            // are added below.
            animationOptionsPanel.Direction = StackPanelDirection.Vertical;
            control.AddChild(animationOptionsPanel);

            StackPanel nameEditorStack = new StackPanel(systemProvider);
            nameEditorStack.Direction = StackPanelDirection.Horizontal;
            nameEditorStack.Height = 0.15f;
            nameEditorStack.X = 0.01f;
            nameEditorStack.Y = 0.01f;
            animationOptionsPanel.AddChild(nameEditorStack);

            TextBlock nameStaticTextBlock = new(systemProvider);
            nameStaticTextBlock.Text = "Name: ";
            nameStaticTextBlock.Width = 0.3f;
            nameEditorStack.AddChild(nameStaticTextBlock);

            selectedAnimationNameValue = new(systemProvider);
            selectedAnimationNameValue.Width = 0.7f;
            // The value text follows AnimationOptionsVM.AnimationName, which the VM sets after a
            // successful rename, so the new name appears here without any code in this screen.
            selectedAnimationNameValue.AddBinding(new DataBinding("UITextBlockText",nameof(AnimationOptionsVM.AnimationName),systemProvider));
            nameEditorStack.AddChild(selectedAnimationNameValue);

            animationSpeedEditorStack = new StackPanel(systemProvider);
            animationSpeedEditorStack.Width = 1.0f;
            animationSpeedEditorStack.Height = 0.15f;
            animationSpeedEditorStack.Direction = StackPanelDirection.Horizontal;
            animationOptionsPanel.AddChild(animationSpeedEditorStack);

            //animation speed
            TextBlock animationStaticTextBlock = new(systemProvider);
            animationStaticTextBlock.Text = "Animation Speed:";
            animationStaticTextBlock.Width = 0.4f;
            animationSpeedEditorStack.AddChild(animationStaticTextBlock);

            Button animationSpeedDownButton = new(systemProvider);
            animationSpeedDownButton.UIStyleVariant = 0;
            animationSpeedDownButton.Width = 0.175f;
            animationSpeedDownButton.Height = 0.6f;
            // Down and up clicks go to the VM handlers, which clamp the speed and rewrite the
            // frame durations; this screen only shows the outcome through the CalculatedFPS
            // binding.
            animationSpeedDownButton.AddEventBinding(new SimpleEventBinding(nameof(AnimationOptionsVM.DownButton_ButtonClicked), nameof(Button.ButtonClicked), systemProvider));
            animationSpeedEditorStack.AddChild(animationSpeedDownButton);
            ObjectHandle<SpriteImage> minusHandle = null;
            minusHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_minus");
            // plusImagePanel holds the icon_minus image and is the down button's child;
            // minusImagePanel further down holds icon_plus for the up button.
            SpriteImagePanel plusImagePanel = new SpriteImagePanel(minusHandle, systemProvider);
            animationSpeedDownButton.AddChild(plusImagePanel);

            animationSpeedValue = new(systemProvider);
            animationSpeedValue.Width = 0.1f;
            // Shows CalculatedFPS as text next to the static fps label; the up and down buttons
            // change it in steps of 1.
            animationSpeedValue.AddBinding(new DataBinding("UITextBlockText", nameof(AnimationOptionsVM.CalculatedFPS), systemProvider));
            animationSpeedEditorStack.AddChild(animationSpeedValue);

            TextBlock fpsTextblock = new(systemProvider);
            fpsTextblock.Text = " fps";
            fpsTextblock.Width = 0.15f;
            animationSpeedEditorStack.AddChild(fpsTextblock);

            Button animationSpeedUpButton = new(systemProvider);
            animationSpeedUpButton.UIStyleVariant = 0;
            animationSpeedUpButton.Height = 0.6f;
            animationSpeedUpButton.Width = 0.175f;
            animationSpeedUpButton.AddEventBinding(new SimpleEventBinding(nameof(AnimationOptionsVM.UpButton_ButtonClicked), nameof(Button.ButtonClicked), systemProvider));
            ObjectHandle<SpriteImage> plusHandle = null;
            plusHandle = assetCache.LoadAssetBySpecialName<SpriteImage>("icon_plus");
            SpriteImagePanel minusImagePanel = new SpriteImagePanel(plusHandle, systemProvider);
            animationSpeedUpButton.AddChild(minusImagePanel);
            // The up button is added after the value and the fps label, so the horizontal row
            // reads: label, minus, value, fps, plus.
            animationSpeedEditorStack.AddChild(animationSpeedUpButton);

            previewimagePanel = SpriteAnimationAnimatedImagePanel.ConstructPanel(systemProvider);
            // The preview is bound to the VM's AnimationToPlay handle, which the VM sets in its
            // constructor from animModel.
            previewimagePanel.AddBinding(new DataBinding("SpriteAnimationAnimatedImagePanel_Animation",nameof(AnimationOptionsVM.AnimationToPlay),systemProvider));
            previewimagePanel.Width = 0.3f;
            previewimagePanel.Height = 0.3f;
            previewimagePanel.HeightType = DimensionType.AspectRatio;
            previewimagePanel.X = 0.1f;
            previewimagePanel.Y = 0.225f;
            previewimagePanel.UIStyleVariant = 1;
            previewimagePanel.Padding = new Microsoft.Xna.Framework.Vector4(0.1f, 0.1f, 0.1f, 0.1f);
            previewimagePanel.BackgroundSkinColor = new Color(230, 230, 230); ;
            control.AddChild(previewimagePanel);

            // Kept in a field so that TransitionedToWithIntent can give it the return intent; it
            // is placed at Y 0 on the content panel.
            exitButton = new ExitButton(systemProvider);
            exitButton.Y = 0.0f;
            control.AddChild(exitButton);
        }

        /// <summary>
        /// The close button hands the opener back the intent the screen was opened with, with the
        /// result its model wrote into it.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // exitButton is created during construction, so it is already set when the screen is
            // entered.
            exitButton.ReturnIntent = intent;
            base.TransitionedToWithIntent(intent, screenManager);
        }
    }
}
