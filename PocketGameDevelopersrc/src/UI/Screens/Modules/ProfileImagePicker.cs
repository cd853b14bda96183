/*
 * Shows a prompt, a vertically scrolling grid of profile images and an exit button, and hands the
 * chosen image's special name back to the screen that opened it. The flow panel binds its
 * ItemsSource to "ProfileTextures" on the data context. Because the picker is also the template
 * selector, ConstructForData turns each ProfileImageModel into an image button. A click writes
 * Success and that item's SpecialName into the intent stored by TransitionedToWithIntent, then
 * transitions back with it, so that call must happen before any click.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class ProfileImagePicker : UIControl, IUITemplateSelector
    {
        private ProfileImagePickerModel model;

        private IAssetCacheSystem assetCache;

        /// <summary>
        /// Intent the picker was opened with; on a click it is filled in and returned, and
        /// ProfileViewModel then checks its code and result.
        /// </summary>
        private TransitionIntent sourceIntent;
        
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            base.TransitionedToWithIntent(intent, screenManager);
            // Stored so b_buttonClicked can return a result; a click before this runs would throw
            // on the null field.
            this.sourceIntent = intent;
        }

        public ProfileImagePicker(ProfileImagePickerModel model, ISystemProvider systemProvider)
        : base(systemProvider)
        {
            this.model = model;

            this.UIStyleVariant = 1;

            UIControl mainContentContainer = new UIControl(systemProvider);
            this.AddChild(mainContentContainer);

            TextBlock prompt = new TextBlock(systemProvider);
            prompt.Text = "Choose a new profile image";
            prompt.Width = 0.7f;
            prompt.Height = 0.05f;
            prompt.HorizontalAlignment = HorizontalAlignment.Center;
            prompt.TextHorizontalJustification = HorizontalAlignment.Center;
            mainContentContainer.AddChild(prompt);

            ScrollPanel scrollPanel = new ScrollPanel(systemProvider);
            

            scrollPanel.Width = 0.8f;
            scrollPanel.X = 0.15f;
            
            scrollPanel.VerticalScrollEnabled = true;

            scrollPanel.Y = 0.15f;
            
            mainContentContainer.AddChild(scrollPanel);

            FlowPanel flow = new FlowPanel(systemProvider);
            flow.Direction = StackPanelDirection.Right;

            flow.HorizontalFlowSpacing = 0.0099f;
            flow.VerticalFlowSpacing = 0.0099f;
            flow.HeightType = DimensionType.Dynamic;
            // Both 0.0099 spacing values are read as PaddingMarginType.Percentage, which is set
            // here and on the next line, one per axis.
            flow.HorizontalFlowSpacingType = PaddingMarginType.Percentage;

            flow.VerticalFlowSpacingType = PaddingMarginType.Percentage;
            // The binding path is a plain string, so renaming
            // ProfileImagePickerModel.ProfileTextures would still compile;
            // HandleChangeIconUrlClick makes that model the picker's DataContext.
            flow.AddBinding(new DataBinding("ItemsSource", "ProfileTextures", systemProvider));
                
             

            flow.ItemsSourceTemplate = this;

            scrollPanel.AddChild(flow);

            ExitButton er = new ExitButton(systemProvider);
            this.AddChild(er);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any data context that is not a
        /// ProfileImageModel.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button b = new Button(this.systemProvider);

            ProfileImageModel imgModel = (ProfileImageModel)dataContext;

            b.Width = 0.2f;
            b.Height = 0.2f;
            b.HeightType = DimensionType.Fixed;

            b.UIStyleVariant = 3;

            // Every button shares this handler, which gets its item back from the button's
            // DataContext; this method does not set that itself.
            b.ButtonClicked += b_buttonClicked;

            ObjectHandle<SpriteImage> text = imgModel.ProfileTexture;

            SpriteImagePanel img = new SpriteImagePanel(text, systemProvider);
            img.Width = 0.85f;
            img.Height = 0.85f;
            // At offset 0.08 and size 0.85 the image spans 0.08 to 0.93 of the button, leaving
            // 0.07 on the far side.
            img.X = 0.08f;
            img.Y = 0.08f;
            b.AddChild(img);

            return b;
        }

        private void b_buttonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            ProfileImageModel model = (ProfileImageModel)button.DataContext;
            this.sourceIntent.IntentResult = TransitionIntentResult.Success;
            this.sourceIntent.ResultValue = model.SpecialName;
            this.ScreenManager.Ref.TransitionBackReturningIntent(null, null, this.sourceIntent, true);
        }


    }
}
