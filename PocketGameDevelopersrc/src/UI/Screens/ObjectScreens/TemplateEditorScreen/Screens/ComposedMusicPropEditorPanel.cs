/*
 * Builds an editor panel for an audio property: a preview button with a play icon, a loop toggle
 * with a checkmark, and a picker button that shows the property name, clip name and thumbnail.
 * Clicks are routed by name to model handlers. Text, tint, images and visibility follow model
 * properties such as AudioClipIsNull, LoopTheAudio, ClipName and PreviewImage. When a returned
 * transition carries intent code 5987, the panel raises OnReceivedPopupResult, which its event
 * binding routes to a handler named HandlePickerReturnedResult. Each Update also advances the
 * model, and two nested one-way converters map a bool to its negation or to grey or white.
 */
using System;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class ComposedMusicPropEditorPanel : UIControl
    {
        /// <summary>
        /// The model supplies the bound values, receives the click handlers and is updated every
        /// frame by this panel.
        /// </summary>
        GenericAudioPropertyEditorModel model;

        /// <summary>
        /// Raised only from TransitionReturnedWithIntentResult, with the intent as sender and null
        /// as the event args.
        /// </summary>
        public event EventHandler OnReceivedPopupResult;
        
        public ComposedMusicPropEditorPanel(GenericAudioPropertyEditorModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            createUI();
        }

        void createUI()
        {
            // The first argument names the handler and the second names the event. The buttons
            // below follow the same pattern.
            AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding("HandlePickerReturnedResult", nameof(OnReceivedPopupResult), systemProvider));

            var buttonPreview = new CaldaTra.UI.Widgets.Button(systemProvider);
            buttonPreview.Width = .3f;
            buttonPreview.Height = 0.5f;
            buttonPreview.ButtonClickSound = null;
            buttonPreview.AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding(nameof(model.HandlePreviewClick), nameof(buttonPreview.ButtonClicked), systemProvider));

            var triangleImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("playButton");
            var trianglePanel = new SpriteImagePanel(triangleImage, systemProvider);
            trianglePanel.Height = 0.9f;
            trianglePanel.Y = 0.05f;

            // The play icon's tint follows AudioClipIsNull, with the converter choosing between
            // dark grey (50, 50, 50) and white.
            var b = new CaldaTra.Engine.Binding.DataBinding("SpriteImagePanelImageColor", nameof(this.model.AudioClipIsNull), systemProvider);
            b.DataConverter = new CaldaTra.Engine.Binding.Converters.BoolToColorConverter(new Color(50, 50, 50), Color.White);
            trianglePanel.AddBinding(b);

            buttonPreview.AddChild(trianglePanel);

            AddChild(buttonPreview);
            
            //Loop Button
            var loopButton = new Button(systemProvider);
            // The loop toggle fills the lower half (Y 0.5, height 0.5), under the preview button,
            // which takes the top half at 0.3 width.
            loopButton.Width = .25f;
            loopButton.X = 0.025f;
            loopButton.Height = 0.5f;
            loopButton.Y = 0.5f;
            loopButton.UIStyleVariant = 5;
            loopButton.AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding(nameof(model.HandleLoopToggle), nameof(loopButton.ButtonClicked), systemProvider));

            AddChild(loopButton);

            var loopButtonText = new TextBlock(systemProvider);
            loopButtonText.Text = "loop";
            loopButtonText.TextHorizontalJustification = HorizontalAlignment.Right;
            loopButtonText.TextVerticalJustfication = VerticalAlignment.Bottom;

            loopButton.AddChild(loopButtonText);

            var loopButtonCheckMark = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("default_checkmark"), systemProvider);
            loopButtonCheckMark.Height = 0.9f;
            loopButtonCheckMark.Y = 0.05f;

            // There is no converter, so the checkmark is visible exactly when LoopTheAudio is
            // true.
            var loopCheckMarkVisibilityBinding = new CaldaTra.Engine.Binding.DataBinding(nameof(loopButtonCheckMark.UIIsVisible), nameof(model.LoopTheAudio), systemProvider);

            loopButtonCheckMark.AddBinding(loopCheckMarkVisibilityBinding);

            loopButton.AddChild(loopButtonCheckMark);

            //Picker Button
            var pickerButton = new Button(systemProvider);
            // nameof gives only the member name "ButtonClicked", so this binds the picker button's
            // own click event even though it is written through loopButton.
            pickerButton.AddEventBinding(new CaldaTra.Engine.Binding.SimpleEventBinding(nameof(model.HandleLaunchPicker), nameof(loopButton.ButtonClicked), systemProvider));
            pickerButton.Width = .65f;
            // With X 0.3 and width 0.65, the picker spans from 0.3 to 0.95 of the panel's width,
            // beside the preview and loop buttons.
            pickerButton.X = 0.3f;
            pickerButton.Y = 0.01f;
            pickerButton.UIStyleVariant = 5;
            pickerButton.Padding = new Vector4(0.05f);
            pickerButton.ButtonClickSound = null;

            AddChild(pickerButton);

            //picker button text label
            var pickerButtonText = new TextBlock(systemProvider);
            pickerButtonText.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", nameof(model.PropertyFriendlyName), systemProvider));
            pickerButtonText.TextVerticalJustfication = VerticalAlignment.Top;
            pickerButtonText.TextHorizontalJustification = HorizontalAlignment.Right;

            pickerButton.AddChild(pickerButtonText);

            var clipName = new UIControl(systemProvider);
            clipName.UIStyleVariant = 1;
            clipName.BackgroundSkinColor = new Color(230, 230, 230);
            clipName.Height = 0.4f;
            clipName.Y = 0.5f;

            //picker button clip name label
            var pickerButtonClipName = new TextBlock(systemProvider);
            pickerButtonClipName.AddBinding(new CaldaTra.Engine.Binding.DataBinding("UITextBlockText", nameof(model.ClipName), systemProvider));
            pickerButtonClipName.TextVerticalJustfication = VerticalAlignment.Middle;
            pickerButtonClipName.TextHorizontalJustification = HorizontalAlignment.Left;
            pickerButtonClipName.X = 0.01f;

            pickerButton.AddChild(pickerButtonClipName);

            var pickerThumbnail = new SpriteImagePanel(systemProvider);
            pickerThumbnail.AddBinding(new CaldaTra.Engine.Binding.DataBinding("SpriteImagePanelSpriteImage", nameof(model.PreviewImage), systemProvider));
            // BoolNegateConverter makes the thumbnail visible only when AudioClipIsNull is false.
            // The clip-name label below uses the same rule.
            var pickerThumbnailVisibilityBinding = new CaldaTra.Engine.Binding.DataBinding(nameof(pickerThumbnail.UIIsVisible), nameof(model.AudioClipIsNull), systemProvider);
            pickerThumbnailVisibilityBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.BoolNegateConverter();
            pickerThumbnail.AddBinding(pickerThumbnailVisibilityBinding);

            var pickerThumbnailTextVisibilityBinding = new CaldaTra.Engine.Binding.DataBinding(nameof(pickerButtonClipName.UIIsVisible), nameof(model.AudioClipIsNull), systemProvider);
            pickerThumbnailTextVisibilityBinding.DataConverter = new CaldaTra.Engine.Binding.Converters.BoolNegateConverter();
            pickerButtonClipName.AddBinding(pickerThumbnailTextVisibilityBinding);

            pickerThumbnail.X = 0.1f;
            pickerThumbnail.Width = 0.35f;
            pickerThumbnail.HorizontalAlignment = HorizontalAlignment.Center;
            // The width is measured against the height, so the thumbnail is 0.35 by 0.35 of the
            // height. At Y 0.625 its bottom edge sits at 0.975.
            pickerThumbnail.WidthType = DimensionType.RelativeToHeight;
            pickerThumbnail.Height = 0.35f;
            pickerThumbnail.Y = 0.625f;

            pickerButton.AddChild(pickerThumbnail);
            
        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);

            // All three must hold: an intent was returned, its code is 5987, and there is a
            // subscriber. Any other code is ignored after the base call.
            if(intent != null && intent.IntCode == 5987 && OnReceivedPopupResult != null)
            {
                OnReceivedPopupResult(intent, null);
            }
        }

        public override void Update(GameTime time)
        {
            base.Update(time);
            // The model advances after the panel's own base update on every frame.
            model.Update(time);
        }

        /// <summary>
        /// Maps true to false and false to true; going back throws, so it supports only one-way
        /// bindings.
        /// </summary>
        public class HasValueBoolSwithConvert : CaldaTra.Engine.Binding.Converters.IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if ((bool)source)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps true to grey (100, 100, 100) and false to white; going back throws, so it supports
        /// only one-way bindings.
        /// </summary>
        public class HasValueToColorConverter : CaldaTra.Engine.Binding.Converters.IDataConverter
        {
            public object ConvertFromSourceToTarget(object source)
            {
                if ((bool)source)
                {
                    return new Color(100, 100, 100);
                }
                else
                {
                    return Color.White;
                }
            }

            public object ConvertFromTargetBackToSource(object target)
            {
                throw new NotSupportedException();
            }
        }
    }
}
