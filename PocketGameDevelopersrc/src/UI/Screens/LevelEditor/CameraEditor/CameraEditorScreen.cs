/*
 * Builds the level editor's camera settings screen. It shows a title bound to the model's prompt
 * text, the game's render target as a large image, and a properties column with zoom,
 * follow-player and vertical-distance editors. Those editors are bound two-way to the model, so
 * each spinner or toggle change is written straight back. When the model reports isUIEdtior as
 * true, the constructor adds no children and leaves the model field null. Each frame, Update
 * passes the game time on to the model, but only when the screen was built in the non-UI-editor
 * case.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using CaldaTra.Engine;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.CameraEditor
{
    class CameraEditorScreen : UIControl
    {
        /// <summary>
        /// Assigned only in the non-UI-editor branch of the constructor; Update checks it for null,
        /// so a screen built for the UI editor never drives the model.
        /// </summary>
        CameraEditorModel model;

        public CameraEditorScreen(ISystemProvider systemProvider, CameraEditorModel model) : base(systemProvider)
        {
            // Everything below, including storing the model, is skipped when isUIEdtior is true,
            // which leaves an empty control.
            if (!model.isUIEdtior)
            {
                this.model = model;

                UIStyleVariant = 1;
                BackgroundSkinColor = new Color(230, 230, 230);

                // Header strip taking the top 0.1 of the screen; it holds only the title.
                var contentArea = new UIControl(systemProvider);
                contentArea.Height = 0.1f;
                this.AddChild(contentArea);

                TextBlock title = new TextBlock(systemProvider);
                title.TextHorizontalJustification = HorizontalAlignment.Left;
                title.TextVerticalJustfication = VerticalAlignment.Bottom;
                title.X = 0.1f;

                // The title's text follows the model property named ScreenPromptPorperty rather
                // than a fixed string, so prompt changes on the model show up here.
                title.AddBinding(
                new DataBinding(
                    targetPropertyName: TextBlock.PropertyNameText,
                    sourcePropertyName: nameof(model.ScreenPromptPorperty),
                    systemProvider: systemProvider
                ));

                contentArea.AddChild(title);



                //The render target of the game screen
                var image = new ImagePanel(
                    model.levelEditorModel.RenderTargetTexture,
                    systemProvider

                );
                // The image spans 0.01 to 0.71 across and 0.15 to 0.85 down. The properties panel
                // below starts at X 0.71 with width 0.285 and ends at 0.995, so the two sit side
                // by side at the same height.
                image.Width = 0.7f;
                image.X = 0.01f;
                image.Height = 0.7f;
                image.Y = 0.15f;
                // Stretch fills the whole 0.7 by 0.7 area, so the render target's aspect ratio is
                // not kept.
                image.ImageFillOptions = AspectRatioFillOptions.Stretch;
                AddChild(image);




                //-- Attributes --
                var attributes = new StackPanel(systemProvider);
                attributes.X = 0.71f;
                attributes.Width = 0.285f;
                attributes.Height = 0.7f;
                attributes.UIStyleVariant = 1; //Color ingnoring texture
                attributes.BackgroundSkinColor = new Color(200, 200, 200);
                attributes.Direction = StackPanelDirection.Vertical;
                attributes.Y = 0.15f;
                AddChild(attributes);


                var attributesTitle = new TextBlock(systemProvider);
                attributesTitle.Text = "Properties";
                // The title and the three editor rows each take 0.15 of the panel's height, 0.6 in
                // all, which leaves the rest of the vertical stack empty.
                attributesTitle.Height = 0.15f;
                attributesTitle.UIStyleVariant = 1; //Color ingnoring texture
                attributesTitle.BackgroundSkinColor = new Color(150, 150, 150);
                attributes.AddChild(attributesTitle);

                var ShowGameHudContainer = new UIControl(systemProvider);
                ShowGameHudContainer.Height = 0.15f;
                attributes.AddChild(ShowGameHudContainer);

                var ShowGameHudText = new TextBlock(systemProvider);
                ShowGameHudText.Text = "Zoom:";
                ShowGameHudContainer.AddChild(ShowGameHudText);

                var ShowGameHudOption = new FloatPropertyEditorPanel(systemProvider);
                // Each spinner step changes the zoom by 0.1.
                ShowGameHudOption.TickCount = 0.1f;


                // TwoWay with immediate sync pushes each spinner change into CameraZoomProperty as
                // soon as it happens, and model changes update the spinner.
                ShowGameHudOption.AddBinding(new DataBinding(
                "FloatPropertyEditorPanel_SpinnerValue",
                nameof(model.CameraZoomProperty),
                systemProvider)
                {
                    BindMode = BindingMode.TwoWay,
                    TwoWaySyncMode = TwoWayBindingSyncMode.ImmediatelySyncOnPropertyChange
                });



                ShowGameHudContainer.AddChild(ShowGameHudOption);


                //Follow Player
                var EnableFollowPlayerContainer = new UIControl(systemProvider);
                EnableFollowPlayerContainer.Height = 0.15f;
                attributes.AddChild(EnableFollowPlayerContainer);

                var EnableFollowPlayerText = new TextBlock(systemProvider);
                EnableFollowPlayerText.Text = "Follow Player";
                // Word wrap lets the label break across lines inside the narrow column.
                EnableFollowPlayerText.AllowWordWrap = true;
                EnableFollowPlayerContainer.AddChild(EnableFollowPlayerText);

                var EnableFollowPlayer = new BoolPropertyEditorPanel(systemProvider);

                // The toggle is bound two-way to EnableCameraFollowing, so switching it changes
                // the model at once.
                EnableFollowPlayer.AddBinding(new DataBinding(
                "BoolEditorPanel_bool",
                nameof(model.EnableCameraFollowing),
                systemProvider)
                {
                    BindMode = BindingMode.TwoWay,
                    TwoWaySyncMode = TwoWayBindingSyncMode.ImmediatelySyncOnPropertyChange
                });


                EnableFollowPlayerContainer.AddChild(EnableFollowPlayer);

           



                //Camera Y
                var CameraYOffsetContainer = new UIControl(systemProvider);
                CameraYOffsetContainer.Height = 0.15f;
                attributes.AddChild(CameraYOffsetContainer);

                var CameraYOffsetText = new TextBlock(systemProvider);
                CameraYOffsetText.Text = "Y Distance:";
                CameraYOffsetContainer.AddChild(CameraYOffsetText);

                // Horizontal spinner with a two-decimal format, so a value of 1.5 is shown as
                // 1.50; this matches the finer 0.01 step set next.
                var CameraYOffsetOption = new FloatPropertyEditorPanel(systemProvider,FloatPropertyEditorPanel.spinnerDirection.horizontal, "{0:0.00}");
                CameraYOffsetOption.TickCount = 0.01f;


                // Same immediate two-way sync as the zoom row, here against CamearaYProperty.
                CameraYOffsetOption.AddBinding(new DataBinding(
                "FloatPropertyEditorPanel_SpinnerValue",
                nameof(model.CamearaYProperty),
                systemProvider)
                {
                    BindMode = BindingMode.TwoWay,
                    TwoWaySyncMode = TwoWayBindingSyncMode.ImmediatelySyncOnPropertyChange
                });



                CameraYOffsetContainer.AddChild(CameraYOffsetOption);



            }
        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // Only defers to the base class; the returned intent's result is not used here.
            base.TransitionReturnedWithIntentResult(intent);


        }

        public override void Update(GameTime time)
        {
            base.Update(time);

            // The model is null when the screen was built for the UI editor, so there is nothing
            // to update.
            if (this.model != null)
            {
                this.model.Update(time);
            }
        }


    }
}
