/*
 * Offers options for one frame of a sprite animation: a float editor for its duration, a delete
 * button shown only when the animation has more than one frame, and a duplicate button.
 * FrameOptionsScreen builds the widgets in its constructor and binds the buttons by method name to
 * FrameOptionsModel, which holds the frame, its parent animation model and the transition state.
 * Delete opens a confirmation screen. When that screen returns with code 91 and an Unknown result,
 * the frame is removed and the screen returns to its opener. Duplicate instead copies the frame's
 * section of its atlas texture into a new texture, writes it as a PNG file and opens the platform
 * share flow.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.Platform;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Threading.Tasks;

using Color = Microsoft.Xna.Framework.Color;

using PAnimationModel = PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models.SpriteEditorAnimationModel;
using panimationFrameModel = PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models.SpriteEditorAnimationFrameModel;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.ManageSprites
{
    public class FrameOptionsScreen : UIControl
    {
        IAssetCacheSystem assetCache;

        /// <summary>
        /// Passed in by the caller; the duration editor is built from its CurrentFrame and
        /// ParentVM.
        /// </summary>
        FrameOptionsModel model;

        ExitButton exitButton;

        public FrameOptionsScreen(FrameOptionsModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl control = new(systemProvider);
            control.Width = 0.9f;
            control.Height = 0.95f;
            control.X = 0.05f;
            control.Y = 0.025f;
            control.UIStyleVariant = 1;
            AddChild(control);

            TextBlock textBlock = new(systemProvider);
            textBlock.Text = "Frame Duration: ";
            textBlock.Y = 0.4f;
            textBlock.Width = 0.3f;
            textBlock.Height = 0.15f;
            textBlock.X = 0.05f;
            textBlock.TextVerticalJustfication = VerticalAlignment.Center;
            control.AddChild(textBlock);

            // The accessor gets a handle to the current raw frame, requested from the asset cache
            // of the system provider that the frame came from, plus the parent's AnimationToPlay
            // handle; the float editor view model reads and writes the duration through it.
            FrameDurationAccessor scopedFrameAccessor = new FrameDurationAccessor(model.CurrentFrame.RawSpriteAnimationFrame.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimationFrame>(model.CurrentFrame.RawSpriteAnimationFrame), model.ParentVM.AnimationToPlay);
            GenericFloatEditorVM durationEditorViewModel = new GenericFloatEditorVM(scopedFrameAccessor, systemProvider);

            GenericFloatEditor editor = new(systemProvider);
            editor.Width = 0.5f;
            editor.Height = 0.15f;
            editor.X = 0.3f;
            editor.Y = 0.4f;
            editor.DataContext = durationEditorViewModel;
            control.AddChild(editor);

            Button renameButton = new(systemProvider);
            renameButton.Width = 0.1f;
            renameButton.Height = 0.1f;
            renameButton.Y = 0.01f;
            renameButton.X = 0.8f;
            // The handler and property names here are plain strings, so they must match
            // FrameOptionsModel.deleteButton_ButtonClicked and CanDelete exactly; the compiler
            // does not check them.
            renameButton.AddEventBinding(new SimpleEventBinding("deleteButton_ButtonClicked", nameof(Button.ButtonClicked), systemProvider));
            // Visibility follows CanDelete, so this trash button is hidden for a one-frame
            // animation.
            renameButton.AddBinding(new DataBinding(nameof(UIControl.UIIsVisible), "CanDelete", systemProvider));
            control.AddChild(renameButton);

            ObjectHandle<SpriteImage> emblem = assetCache.LoadAssetBySpecialName<SpriteImage>("trash");
            SpriteImagePanel spritePanel = new(emblem, systemProvider);
            spritePanel.Width = 0.8f;
            spritePanel.X = 0.1f;
            spritePanel.Y = 0.1f;
            renameButton.AddChild(spritePanel);

            Button dupliButton = new(systemProvider);
            dupliButton.Width = 0.3f;
            dupliButton.Height = 0.3f;
            dupliButton.Y = 0.65f;
            dupliButton.X = 0.1f;
            dupliButton.UIStyleVariant = 2;
            dupliButton.BackgroundSkinColor = new Color(230, 230, 230);
            // Bound by string to FrameOptionsModel.DuplicatedButton_ButtonClicked, which exports
            // and shares the frame image.
            dupliButton.AddEventBinding(new SimpleEventBinding("DuplicatedButton_ButtonClicked", nameof(Button.ButtonClicked), systemProvider));
            TextBlock textBlock4 = new TextBlock(systemProvider);
            textBlock4.Text = "Duplicate";
            textBlock4.X = 0.5f;
            textBlock4.TextVerticalJustfication = VerticalAlignment.Center;

            dupliButton.AddChild(textBlock4);

            ObjectHandle<SpriteImage> dupeEmblem = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_copy");
            SpriteImagePanel dupeImagePanel = new(dupeEmblem, systemProvider);
            dupeImagePanel.Width = 0.3f;
            dupeImagePanel.X = 0.05f;
            dupeImagePanel.Y = 0.05f;
            dupliButton.AddChild(dupeImagePanel);
            control.AddChild(dupliButton);

            exitButton = new ExitButton(systemProvider);
            control.AddChild(exitButton);
        }

        /// <summary>
        /// The close button hands the opener back the intent the screen was opened with, with the
        /// result its model wrote into it.
        /// </summary>
        public override void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            exitButton.ReturnIntent = intent;
            base.TransitionedToWithIntent(intent, screenManager);
        }
    }

    public class FrameOptionsModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private bool canDelete;
        public bool CanDelete
        {
            get => canDelete;
            set
            {
                canDelete = value;
                NotifyPropertyChange("CanDelete");
            }
        }

        ISystemProvider systemProvider;
        ScreenManager ScreenManager;
        TransitionIntent SourceIntent;

        public SpriteEditorAnimationModel ParentVM { get; private set; }
        public SpriteEditorAnimationFrameModel CurrentFrame { get; private set; }

            public FrameOptionsModel(SpriteEditorAnimationFrameModel currentFrame, SpriteEditorAnimationModel parentVM, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            ParentVM = parentVM;
            CurrentFrame = currentFrame;

            // Computed once, at construction: with 3 frames CanDelete becomes true, and with 1 it
            // keeps its default of false, so the delete button stays hidden for the last frame.
            if(ParentVM.AnimationFrames.Count > 1)
            {
                CanDelete = true;
            }
        }

        public void DuplicatedButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            sendToDiscord();
        }

        public async Task sendToDiscord()
        {
            IFileSystemAccessor fileSystem = systemProvider.GetSystem<IFileSystemAccessor>();
            IFilePathSystem fps = CurrentFrame.Texture.BaseRef.OriginSystemProvider.GetSystem<IFilePathSystem>();
            string saveLocation = fps.GameDirectory();

            // The frame image is a section of an atlas texture, so the whole atlas is read first;
            // for example, a 256 × 256 atlas fills an array of 65,536 colours.
            ObjectHandle<STexture> texture = CurrentFrame.RawSpriteAnimationFrame.FrameImage.Ref.SourceAtlas.Texture;
            Texture2D tTexture = texture.Ref.Texture;
            Rectangle sourceSection = CurrentFrame.RawSpriteAnimationFrame.FrameImage.Ref.SourceRectangle;
            Color[] tempData = new Color[(tTexture.Width) * (tTexture.Height)];
            tTexture.GetData(tempData);
            // GetImageData is given the full pixel array, the atlas width and sourceSection, and
            // its result is written into a texture of exactly sourceSection's size.
            Color[] tempData2 = ImageProcessing.GetImageData(tempData, tTexture.Width, sourceSection);
            CaldaTra.Engine.AssetManagement.NativeAssetFactory factory = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<CaldaTra.Engine.AssetManagement.NativeAssetFactory>();

            Texture2D tex = factory.CreateTemporaryTexture(sourceSection.Width, sourceSection.Height);
            tex.SetData(tempData2);

            // The PNG is written as Icon.png in the AppData default location, and the using block
            // closes the stream before sharing, so the file is complete when the share flow opens.
            string filePath = Path.Combine(fileSystem.DefaultGameLocation(FileDriveType.AppData), "Icon.png");
            using (Stream st = fileSystem.FileWriteStream(filePath, new FileDriveTypeDefinition(FileDriveType.AppData)))
            {
                tex.SaveAsPng(st, sourceSection.Width, sourceSection.Height);
            }

            // Hands the file path to the platform share flow with the image/png type and two
            // prompt strings.
            fileSystem.NavigateToShare("image/png", "What are the odds this image shows up first try..", "Where do you want to share this?", filePath);
        }

        public void deleteButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ConfirmActionScreen screen = new ConfirmActionScreen(systemProvider);
            ConfirmActionVM model = new ConfirmActionVM("Are you sure you want to delete this frame?", "trash", systemProvider);
            screen.DataContext = model;

            // sender must be a UIControl; its ScreenManager opens a fresh screen, which gets the
            // confirmation control as its child.
            ObjectHandle<UIScreen> screenTransitionTo = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();

            screenTransitionTo.Ref.AddChild(screen);

            // Code 91 is the one TransitionReturnedWithIntentResult checks when the confirmation
            // screen returns.
            TransitionIntent intent = new TransitionIntent(91, "fisih");

            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(screenTransitionTo, null, null, intent);
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if (intent is null) return;
            switch (intent.IntCode)
            {
                case 91:
                    // An Unknown result is the case that removes the frame; any other result
                    // leaves both the frame and this screen as they are.
                    if (intent.IntentResult == TransitionIntentResult.Unknown)
                    {
                        ParentVM.RemoveFrame(CurrentFrame);
                        // After the removal, this screen returns to its own opener with the intent
                        // it was entered with.
                        ScreenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);
                    }
                    break;
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Both values are used later by TransitionReturnedWithIntentResult, so this must run
            // before a delete confirmation comes back.
            this.ScreenManager = screenManager;
            this.SourceIntent = intent;
        }
    }
}
