/*
 * View model behind ZoomPanel. Its properties raise change notifications under the exact names the
 * panel's bindings use. Its two click handlers turn frame clicks and reset clicks into calls to
 * the parent ClickableImagePanelModel's SetZoomLevel.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Structures;
using CaldaTra.UI;


using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets;


namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class ZoomPanelVm : BasePropertyChangeNotifier
    {
        //  -=Obsevered Vars=-
        private ObjectHandle<SpriteImage> frameImage;
        private float zoomSelectionX;
        private float zoomSelectionY;
        private float zoomSelectionSize;
        private int desiredZoom;

        public SpriteEditorAnimationFrameModel frame;

        //  -=Props=-
        public ObjectHandle<SpriteImage> FrameImage
        {
            // The setter is private, so SetZoomFrame is the only way to change the image.
            get => frameImage; private set
            {
                frameImage = value;
                NotifyPropertyChange("FrameImage");
            }
        }

        public float ZoomSelectionX
        {
            get => zoomSelectionX; set
            {
                zoomSelectionX = value;
                NotifyPropertyChange("ZoomSelectionX");
            }
        }

        public float ZoomSelectionY
        {
            get => zoomSelectionY; set
            {
                zoomSelectionY = value;
                NotifyPropertyChange("ZoomSelectionY");
            }
        }

        public float ZoomSelectionSize
        {
            get => zoomSelectionSize; set
            {
                zoomSelectionSize = value;
                NotifyPropertyChange("ZoomSelectionSize");
            }
        }

        public int DesiredZoom
        {
            get => desiredZoom; set
            {
                desiredZoom = value;
                NotifyPropertyChange("DesiredZoom");
            }
        }

        public ClickableImagePanelModel ParentVM { get; private set; }
        
        /// <summary>
        /// Values are set through the properties rather than the fields, so each one raises its
        /// notification. Defaults are zoom 2 and a selection of size 1 at (0, 0), which covers the
        /// whole frame.
        /// </summary>
        public ZoomPanelVm(ClickableImagePanelModel parentVM)
        {
            ParentVM = parentVM;
            DesiredZoom = 2;
            ZoomSelectionSize = 1f;
            ZoomSelectionX = 0f;
            ZoomSelectionY = 0f;
        }
        

        public void SetZoomFrame(SpriteEditorAnimationFrameModel frame)
        {
            FrameImage = frame.Texture;
        }

        /// <summary>
        /// Expects the sender to be the frame Button. It converts the release point into fractions
        /// of the button's actual size: releasing at (50, 30) on a 200 by 120 frame gives (0.25,
        /// 0.25). Those fractions go to the parent together with the spinner's DesiredZoom.
        /// </summary>
        public void ChangePositionClick(object sender, ScreenLocationClickedArgs e)
        {
            Button b = sender as Button;
            float cx = e.RelativeToUIReleaseLocation.X/b.ActualWidth;
            float cy = e.RelativeToUIReleaseLocation.Y/b.ActualHeight;

           ParentVM.SetZoomLevel(DesiredZoom,new Vector2(cx,cy));
        }
        
        
        /// <summary>
        /// Resets to zoom 1 at the origin, ignoring both DesiredZoom and the click point.
        /// </summary>
        public void ResetClicked(object sender, ScreenLocationClickedArgs e)
        {
            ParentVM.SetZoomLevel(1f,new Vector2(0f,0f));
        }
    }
}
