/*
 * Shows an animation's frames as a horizontal row of buttons and lets the user change the duration
 * of the selected frame. The row's ItemsSource is bound to this panel's ChildrenItemsSource
 * property, and this panel acts as the item template, so ConstructForData builds one button per
 * item. Clicking a frame button highlights it, stores it as the model's SelectedFrame and reveals
 * the duration row below. The plus and minus buttons parse the shown duration, step it, write it
 * to the frame asset loaded through the game engine's asset cache, and then ask the owning
 * animation to refresh its frame durations. The panel's DataContext must be an
 * EntityAnimationsModel because both click paths cast it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Collections;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class AnimationAllFramesPanel : UIControl, IUITemplateSelector
    {
        public const string PropertyNameChildrenItemsSource = "AllAnimationFrames_ChildrenItemsSource";
        /// <summary>
        /// Metadata and value holder for the ChildrenItemsSource property; both stay null until
        /// InitializeProperties registers them.
        /// </summary>
        private PropertyMetadata<IEnumerable> ChildrenItemsSourceMetadata;
        private Property<IEnumerable> ChildrenItemsSourceProperty;

        /// <summary>
        /// Items that back the frame row; each item becomes the DataContext of a button built by
        /// ConstructForData and is later cast to SpriteFrameImageModel when clicked.
        /// </summary>
        public IEnumerable ChildrenItemsSource
        {
            get
            {
                return ChildrenItemsSourceProperty.Value;
            }
            set
            {
                ChildrenItemsSourceProperty.Value = value;
            }
        }

        /// <summary>
        /// Binds the row's ItemsSource to this panel's ChildrenItemsSource, so setting
        /// ChildrenItemsSource fills the row.
        /// </summary>
        private DataBinding childrenSourceDataBinding;
        /// <summary>
        /// Holds the model passed to the constructor, but both duration handlers replace it with
        /// the current DataContext before using it.
        /// </summary>
        private EntityAnimationsModel animationModel;
        /// <summary>
        /// Set on each plus or minus click from the engine of the current model; it stays null
        /// until the first click.
        /// </summary>
        public IAssetCacheSystem loadedGameassetCache { get; private set; }

        /// <summary>
        /// Shows the selected frame's duration as text; the duration handlers read their starting
        /// value from it and write the new value back.
        /// </summary>
        private TextBlock animationSpeedValue2;

        /// <summary>
        /// Row holding the duration label, minus button, value, unit text and plus button, hidden
        /// until a frame is selected.
        /// </summary>
        private StackPanel FrameDurationstack;

        public AnimationAllFramesPanel(EntityAnimationsModel animationModel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.animationModel = animationModel;
            ConstructUI();
        }

        /// <summary>
        /// Lays out the frame row in the top 70% of the panel and the duration row in the bottom
        /// 30% (Y 0.7, height 0.3).
        /// </summary>
        private void ConstructUI()
        {
            var assetCacheSys = systemProvider.GetSystem<IAssetCacheSystem>();

            StackPanel listPanel = new StackPanel(systemProvider);
            listPanel.Height = 0.7f;
            listPanel.Direction = StackPanelDirection.Horizontal;

            // The property is referred to by its constant name, so it must already exist under
            // that name when Bind runs.
            childrenSourceDataBinding = new DataBinding(listPanel, "ItemsSource", this, PropertyNameChildrenItemsSource, systemProvider);
            childrenSourceDataBinding.Bind();

            // Makes the row call ConstructForData on this panel to build each item's control.
            listPanel.ItemsSourceTemplate = this;

            AddChild(listPanel);

            // Child widths in this row are 0.4 label, 0.15 minus, 0.1 value, 0.15 unit text and
            // 0.15 plus, which adds up to 0.95 of the width.
            FrameDurationstack = new StackPanel(systemProvider);
            FrameDurationstack.Width = 1f;
            FrameDurationstack.Height = 0.3f;
            FrameDurationstack.Y = 0.7f;
            FrameDurationstack.Direction = StackPanelDirection.Horizontal;
            // Shown by RootButton_ButtonClicked so the buttons only act once a frame has been
            // selected.
            FrameDurationstack.IsVisible = false;
            AddChild(FrameDurationstack);
            TextBlock FrameDurationstacklabel = new TextBlock(systemProvider);
            FrameDurationstacklabel.Text = "Frame Duration:";
            FrameDurationstacklabel.Width = 0.4f;
            FrameDurationstacklabel.TextColor = new Color(102, 102, 102);
            FrameDurationstack.AddChild(FrameDurationstacklabel);

            Button DownButton = new Button(systemProvider);
            DownButton.UIStyleVariant = 0;
            DownButton.Width = 0.15f;
            DownButton.Height = 0.5f;
            DownButton.ButtonClicked += DownButton2_ButtonClicked;

            FrameDurationstack.AddChild(DownButton);

            ObjectHandle<SpriteImage> imageDownHandle = null;
         
            imageDownHandle = assetCacheSys.LoadAssetBySpecialName<SpriteImage>("icon_minus");
           
        
            
            // Icon inset by 0.15 on each side with 0.7 size, which centres it inside the minus
            // button.
            SpriteImagePanel downButtonPanel = new SpriteImagePanel(imageDownHandle,systemProvider);
            
            downButtonPanel.Width = 0.7f;
            downButtonPanel.Height = 0.7f;
            downButtonPanel.X = 0.15f;
            downButtonPanel.Y = 0.15f;
            DownButton.AddChild(downButtonPanel);

            animationSpeedValue2 = new TextBlock(systemProvider);
            animationSpeedValue2.Width = 0.1f; 
            FrameDurationstack.AddChild(animationSpeedValue2);
            TextBlock FrameDurationstack2 = new TextBlock(systemProvider);
            FrameDurationstack2.Text = " seconds";
            FrameDurationstack2.Width = 0.15f;
            FrameDurationstack2.TextColor = new Color(102, 102, 102);
            FrameDurationstack.AddChild(FrameDurationstack2);

            Button UpButton = new Button(systemProvider);

            UpButton.UIStyleVariant = 0;
            UpButton.Height = 0.5f;
            UpButton.Width = 0.15f;

            UpButton.ButtonClicked += UpButton2_ButtonClicked;

            ObjectHandle<SpriteImage> imageUpHandle2 = null;

            imageUpHandle2 = assetCacheSys.LoadAssetBySpecialName<SpriteImage>("icon_plus");


            SpriteImagePanel upButtonPanel2 = new SpriteImagePanel(imageUpHandle2, systemProvider);

            upButtonPanel2.Width = 0.7f;
            upButtonPanel2.Height = 0.7f;
            upButtonPanel2.X = 0.15f;
            upButtonPanel2.Y = 0.15f;
            UpButton.AddChild(upButtonPanel2);

            FrameDurationstack.AddChild(UpButton);
        }

        /// <summary>
        /// Raises the selected frame's duration by 0.1 seconds, except that any value below 0.1
        /// becomes exactly 0.1; for example 0.05 becomes 0.1 and 0.3 becomes about 0.4.
        /// </summary>
        private void UpButton2_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            float currentSpeed = float.Parse(animationSpeedValue2.Text);
            if (currentSpeed < 0.1)
            {
                currentSpeed = 0.1f;
            }
            else
            {
                currentSpeed = currentSpeed + 0.1f;
            }

            // Resolves the model and asset cache from the current DataContext rather than from the
            // constructor argument.
            animationModel = (EntityAnimationsModel)DataContext;
            loadedGameassetCache = animationModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            // Loads the selected frame and the selected animation by their serialized asset ids so
            // the edit applies to the cached asset objects.
            ObjectHandle<SpriteAnimationFrame> selected_animationFrame_Handle = loadedGameassetCache.LoadObject<SpriteAnimationFrame>(animationModel.SelectedFrame.Frame.SerializedAssetId);

            ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation> animationHandle2 = loadedGameassetCache.LoadObject<CaldaTra.Engine.Animation.SpriteAnimation>(animationModel.SelectedAnimation.AnimationToPlay.Ref.SerializedAssetId);

            selected_animationFrame_Handle.Ref.FrameDuration = currentSpeed;

            // The animation is refreshed after the frame changes so it picks up the new duration.
            animationHandle2.Ref.RefreshFrameDurations();

            animationSpeedValue2.Text = currentSpeed.ToString();
        }

        /// <summary>
        /// Lowers the duration by 0.1 seconds and replaces any result below 0.1 with 0.05, which is
        /// the smallest value reachable here; for example 0.3 becomes about 0.2, and 0.1 gives 0.0,
        /// which is then set to 0.05.
        /// </summary>
        private void DownButton2_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            float currentSpeed = float.Parse(animationSpeedValue2.Text);
            currentSpeed = currentSpeed - 0.1f;
            if (currentSpeed < 0.1)
            {
                currentSpeed = 0.05f;
            }

            animationModel = (EntityAnimationsModel)DataContext;
            loadedGameassetCache = animationModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            // Applies the new value the same way as the plus button: it updates the frame asset,
            // refreshes the animation, then updates the text.
            ObjectHandle<SpriteAnimationFrame> selected_animationFrame_Handle = loadedGameassetCache.LoadObject<SpriteAnimationFrame>(animationModel.SelectedFrame.Frame.SerializedAssetId);

            ObjectHandle<CaldaTra.Engine.Animation.SpriteAnimation> animationHandle2 = loadedGameassetCache.LoadObject<CaldaTra.Engine.Animation.SpriteAnimation>(animationModel.SelectedAnimation.AnimationToPlay.Ref.SerializedAssetId);

            selected_animationFrame_Handle.Ref.FrameDuration = currentSpeed;

            animationHandle2.Ref.RefreshFrameDurations();

            animationSpeedValue2.Text = currentSpeed.ToString();


        }

        /// <summary>
        /// Registers the ChildrenItemsSource property under its constant name and keeps its value
        /// holder for the accessor.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            ChildrenItemsSourceMetadata = CreateProperty(PropertyNameChildrenItemsSource, "category", "description", true, default(IEnumerable));

            ChildrenItemsSourceProperty = GetProperty(ChildrenItemsSourceMetadata);
        }

        /// <summary>
        /// Builds one frame button whose image and label bind by path to the item's
        /// SourceRectangle, Texture and FrameDuration.
        /// </summary>
        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            Button button = new Button(systemProvider);

            ImagePanel imagePanel = new ImagePanel(systemProvider);
            imagePanel.AddBinding(new DataBinding("UIImageSource", "SourceRectangle", systemProvider));
            imagePanel.AddBinding(new DataBinding("UIImagePanelImage", "Texture", systemProvider));

            imagePanel.Width = 0.7f;
            imagePanel.Height = 0.6f;
            imagePanel.X = 0.15f;
            imagePanel.Y = 0.05f;

            TextBlock animationFrameLabel = new TextBlock(systemProvider);
            animationFrameLabel.AddBinding(new DataBinding("UITextBlockText", "FrameDuration", systemProvider));

            animationFrameLabel.Y = 0.75f;
            animationFrameLabel.X = 0.05f;
            animationFrameLabel.Width = 0.9f;
            animationFrameLabel.Height = 0.2f;

            button.AddChild(animationFrameLabel);
            button.AddChild(imagePanel);
           
            // Each frame button takes a quarter of the row's width, so four frames fill it.
            button.Width = 0.25f;
            button.Height = 0.9f;
            button.UIStyleVariant = 6;
            button.ButtonClicked += RootButton_ButtonClicked;

            return button;
        }

        /// <summary>
        /// Frame button currently highlighted; null until the first frame is clicked.
        /// </summary>
        Button selectedFrameButton;
        /// <summary>
        /// Keeps exactly one frame highlighted: the previous button goes back to style 6 on white,
        /// and the clicked one gets style 1 on grey.
        /// </summary>
        private void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button theButton = (Button)sender;

            if (selectedFrameButton != null)
            {
                selectedFrameButton.UIStyleVariant = 6;
                selectedFrameButton.BackgroundSkinColor = Color.White;
            }

            selectedFrameButton = theButton;

            theButton.UIStyleVariant = 1;
            theButton.BackgroundSkinColor = new Color(100, 100, 100);
            FrameDurationstack.IsVisible = true;

            // The button's DataContext is the row item it was built for, here expected to be a
            // SpriteFrameImageModel.
            SpriteFrameImageModel frameImage = (SpriteFrameImageModel)theButton.DataContext;

            EntityAnimationsModel model = (EntityAnimationsModel)DataContext;
            model.SelectedFrame = frameImage;


            // Updates both the model's duration text and the visible value, since the plus and
            // minus buttons start from the visible text.
            model.SelectedFrameDuration = frameImage.FrameDuration.ToString();

            animationSpeedValue2.Text = frameImage.FrameDuration.ToString();
        }
    }
}
