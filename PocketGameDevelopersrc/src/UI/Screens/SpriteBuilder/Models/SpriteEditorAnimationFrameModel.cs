/*
 * Wraps one SpriteAnimationFrame for the editor's frame strip, reading and writing its duration
 * straight through to the frame and tracking whether it is the selected frame. It holds its own
 * handles to the frame and to the frame's image. A click on its button is passed to the parent
 * animation model.
 */
using Microsoft.Xna.Framework;
using CaldaTra;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    public class SpriteEditorAnimationFrameModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// No value is stored here: each set writes to the underlying frame and raises the
        /// notification, which is why assigning a duration to itself refreshes bindings.
        /// </summary>
        public float FrameDuration
        {
            get { return curFrame.Ref.FrameDuration; }
            set
            {
                curFrame.Ref.FrameDuration = value;
                NotifyPropertyChange("FrameDuration");
            }
        }

        private bool isActiveFrame = false;
        /// <summary>
        /// Raises a notification on every set; the selection itself is driven from the parent model
        /// through SetActiveFrame.
        /// </summary>
        public bool IsActiveFrame
        {
            get { return isActiveFrame; }
            set
            {
                isActiveFrame = value;
                NotifyPropertyChange("IsActiveFrame");
            }
        }

        public SpriteImage FrameImage
        {
            get { return curFrame.Ref.FrameImage.Ref; }
        }

        public SpriteAnimationFrame RawSpriteAnimationFrame
        {
            get { return curFrame.Ref; }
        }

        /// <summary>
        /// Set only in the constructor, from a new handle instance for the frame's image, while
        /// FrameImage reads the frame's current image on every get.
        /// </summary>
        private ObjectHandle<SpriteImage> texture;
        public ObjectHandle<SpriteImage> Texture
        {
            get { return texture; }
            private set
            {
                texture = value;
                NotifyPropertyChange("Texture");
            }
        }

        private ObjectHandle<SpriteAnimationFrame> curFrame;
        private SpriteEditorAnimationModel ParentVM;

        public SpriteEditorAnimationFrameModel(SpriteAnimationFrame frame, ISystemProvider systemProvider, SpriteEditorAnimationModel parentVM)
        {
            ParentVM = parentVM;
            // Get an instance of the handle in case of shared frames that may delete, etc from this instance
            curFrame = frame.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(frame);
            var originalTexture = curFrame.Ref.FrameImage;
            this.Texture = originalTexture.Ref.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset(originalTexture);
        }

        public void RootButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // A click already marked handled is ignored. Otherwise the parent first places its
            // context menu on this button and then makes the button's frame model active.
            if (e.InputSystem.Handled)
                return;

            var rootButton = (Button)sender;
            var frameModel = (SpriteEditorAnimationFrameModel)rootButton.DataContext;
            ParentVM.SetUpClickForContextMenu(rootButton);
            ParentVM.SetActiveFrame(frameModel);
        }

        /// <summary>
        /// Marks presses on the frame button as handled in the input system.
        /// </summary>
        public void handleInputPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
        }
    }
}
