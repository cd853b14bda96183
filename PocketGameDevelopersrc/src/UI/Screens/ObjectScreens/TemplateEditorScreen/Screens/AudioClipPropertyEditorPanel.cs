/*
 * Edits an audio clip property, using a preview button on the left and a wider button on the right
 * that opens a picker. Clicks and popup results are connected through named event bindings, with
 * each action going to a handler name on the data side. Visual state comes from data bindings:
 * AudioClipIsNull decides the play icon's colour and whether the clip name and preview image are
 * visible. Results that come back from a screen transition are forwarded through
 * OnReceivedPopupResult only when their intent carries the code this panel checks for.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class AudioClipPropertyEditorPanel : UIControl
    {
        /// <summary>
        /// Raised with the returned TransitionIntent as sender and null arguments; the
        /// HandlePickerReturnedResult binding listens to it.
        /// </summary>
        public event EventHandler OnReceivedPopupResult;

        public AudioClipPropertyEditorPanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            createUI();
        }

        private void createUI()
        {
            // Links this panel's OnReceivedPopupResult event to a handler named
            // HandlePickerReturnedResult.
            AddEventBinding(new SimpleEventBinding("HandlePickerReturnedResult", "OnReceivedPopupResult", systemProvider));

            Button PreviewAudioBtn = new Button(systemProvider);
            PreviewAudioBtn.Width = 0.3f;
            // Clears the click sound, the same as on the picker button, so these buttons play no
            // default click sound.
            PreviewAudioBtn.ButtonClickSound = null;
            PreviewAudioBtn.AddEventBinding(new SimpleEventBinding("HandlePreviewClick", "ButtonClicked", systemProvider));

            SpriteImagePanel img = new SpriteImagePanel(systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("playButton"), systemProvider);
            img.Height = 0.8f;
            img.Y = 0.1f;
            DataBinding previewBinding = new DataBinding("SpriteImagePanelImageColor", "AudioClipIsNull", systemProvider);
            // AudioClipIsNull picks between dark grey and white for the play icon.
            previewBinding.DataConverter = new BoolToColorConverter(new Color(50, 50, 50), Color.White);
            img.AddBinding(previewBinding);

            TextBlock textblock = new TextBlock(systemProvider);
            textblock.Height = 0.2f;
            textblock.Y = 0.8f;
            textblock.AddBinding(new DataBinding("UITextBlockText", "AudioClipName", systemProvider));


            PreviewAudioBtn.AddChild(img);

            AddChild(PreviewAudioBtn);

            Button pickListBtn = new Button(systemProvider);
            // Clicks on this button go to a handler named HandleLaunchPicker.
            pickListBtn.AddEventBinding(new SimpleEventBinding("HandleLaunchPicker", "ButtonClicked", systemProvider));
            pickListBtn.Width = 0.65f;
            pickListBtn.X = 0.3f;
            pickListBtn.Y = 0.01f;
            pickListBtn.UIStyleVariant = 5;
            pickListBtn.Padding = new Microsoft.Xna.Framework.Vector4(0.05f);
            pickListBtn.ButtonClickSound = null;
            AddChild(pickListBtn);

            TextBlock textblock2 = new TextBlock(systemProvider);
            // Property name is drawn at the top right of the picker button, and the clip name at
            // the bottom left.
            textblock2.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            textblock2.TextVerticalJustfication = VerticalAlignment.Top;
            textblock2.TextHorizontalJustification = HorizontalAlignment.Right;
            pickListBtn.AddChild(textblock2);

            UIControl container = new UIControl(systemProvider);
            container.UIStyleVariant = 1;
            container.BackgroundSkinColor = new Color(230, 230, 230);
            container.Height = 0.4f;
            container.Y = 0.5f;

            TextBlock textblock3 = new TextBlock(systemProvider);
            textblock3.TextVerticalJustfication = VerticalAlignment.Bottom;
            textblock3.TextHorizontalJustification = HorizontalAlignment.Left;
            textblock3.AddBinding(new DataBinding("UITextBlockText", "ClipName", systemProvider));
            textblock3.X = 0.01f;
            pickListBtn.AddChild(textblock3);

            SpriteImagePanel audioIcon = new SpriteImagePanel(systemProvider);
            audioIcon.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "PreviewImage", systemProvider));

            // Negating AudioClipIsNull shows the preview image and the clip name only when a clip
            // is set. The same binding object is added to both controls.
            DataBinding audioIconBinding = new DataBinding("UIIsVisible", "AudioClipIsNull", systemProvider);
            audioIconBinding.DataConverter = new BoolNegateConverter();
            audioIcon.AddBinding(audioIconBinding);
            textblock3.AddBinding(audioIconBinding);
            audioIcon.X = 0.1f;
            audioIcon.Width = 0.35f;
            audioIcon.HorizontalAlignment = HorizontalAlignment.Center;
            // Width is measured against width, and the control is centred horizontally.
            audioIcon.WidthType = DimensionType.RelativeToWidth;
            audioIcon.Height = 0.35f;
            audioIcon.Y = 0.625f;

            pickListBtn.AddChild(audioIcon);

        }

        /// <summary>
        /// Runs the base handling first, then forwards the intent only if it is not null, its
        /// IntCode is 5987 and the event has subscribers.
        /// </summary>
        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);
            if (intent != null)
            {
                if (intent.IntCode == 5987)
                {
                    if (OnReceivedPopupResult != null)
                    {
                        OnReceivedPopupResult(intent, null);
                    }
                }

            }
        }

    }
}
