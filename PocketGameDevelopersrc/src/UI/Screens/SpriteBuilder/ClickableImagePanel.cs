/*
 * Draws an editable sprite frame over a grey checkerboard and turns touches on it into texture
 * pixels for the model. A press raises ImageClicked, each move onto a new pixel raises
 * ImageDragged, and the release raises ImageReleased. The drag and release events carry the
 * stroke's pixels from one shared list. Two-finger pinches are read from the touch panel's gesture
 * queue and become a zoom level clamped between 1 and 4 plus a centre point, both pushed to the
 * model; while a pinch runs, drawing input is skipped. When the model reports a texture change,
 * the panel refreshes its frame, onion-skin and preview images.
 */
using CaldaTra.UI.Widgets;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.Engine.AssetManagement;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CaldaTra.Graphics;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI.Widgets.Containers;
using System;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using System.Collections.Generic;
using CaldaTra.Structures;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    public class ClickableImagePanel : UIControl
    {
        public event EventHandler<ClickableImageClickedEventArgs> ImageClicked;
        public event EventHandler<ClickableImageDraggedEventArgs> ImageDragged;
        public event EventHandler<ClickableImageReleasedEventArgs> ImageReleased;

        /// <summary>
        /// Set by a press inside the control and cleared on release or when a pinch sample arrives.
        /// Moves and releases are acted on only while it is set.
        /// </summary>
        private bool lastPressWasInControl;
        private ImagePanel onionSkinImage;
        private ImagePanel imageToDraw;
        private ImagePanel previewImage;
        private ClickableImagePanelModel model;
        /// <summary>
        /// The last reported touch point, passed by ref to the move helper, which compares the next
        /// move against it. A press resets it to the press location.
        /// </summary>
        private ScreenPressIdLocation? previousMovedRelativeLocation;
        /// <summary>
        /// Pixels touched in the current stroke. This same list instance is handed to the drag and
        /// release event args, and it is cleared when a stroke or pinch ends.
        /// </summary>
        private List<Point> inProgressPixels;
        private TextBlock tutText;
        /// <summary>
        /// True from the first Pinch sample until PinchComplete. While it is set, HandleInput
        /// returns before any press, release or move handling.
        /// </summary>
        private bool gestureActive;
        public Vector2 lastCenterPoint { get; private set; }
        public float currentZoomLevel = 1f;
        /// <summary>
        /// The zoom level at the start of the current pinch. Each new zoom is scaled from it.
        /// </summary>
        float initialZoomLevel = 1f;
        /// <summary>
        /// The finger distance at the first Pinch sample. A value of 0 means no pinch is in
        /// progress, which makes the next Pinch sample record fresh starting values.
        /// </summary>
        float previousDelta = 0f;
        private Vector2 frameSpacePercOriginalMidpoint = Vector2.Zero;
        private Vector2 originalCenterOfFrame = Vector2.Zero;
        private Vector2 originalOffsetOfZoomCenterFromRealCenterInFrameSpace = Vector2.Zero;
        /// <summary>
        /// Set on PinchComplete so that the release which follows is handled only once a single
        /// press remains.
        /// </summary>
        bool gestureEnding = false;
        private ScreenPressIdLocation finger2;
        private ScreenPressIdLocation finger1;

        public ClickableImagePanel(ISystemProvider systemProvider) : base(systemProvider)
        {
            // Point filtering keeps the four squares of the 2x2 checkerboard sharp when the
            // texture is stretched over the control.
            TextureSamplerKey key = new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp);
            var handle = systemProvider.GetSystem<IAssetFactorySystem>()
                .AssetFactory<TextureFactory>().CreateTexture(2, 2, key, Color.Gray);
            var data = handle.Ref.GetColorArrayReference();
            bool even = true;

            for (int i = 0; i < data.Length; i++)
            {
                // Flipping at each row start offsets the pattern from row to row. For the 2x2
                // texture the grey values come out 200,150 on the first row and 150,200 on the
                // second. Without the flip, both rows would be 150,200, which gives stripes
                // instead of a checkerboard.
                if (i % handle.Ref.Width == 0)
                    even = !even;

                if (even)
                {
                    data[i].R = 150;
                    data[i].G = 150;
                    data[i].B = 150;
                    even = false;
                }
                else
                {
                    data[i].R = 200;
                    data[i].G = 200;
                    data[i].B = 200;
                    even = true;
                }
            }
            handle.Ref.SetColor(data);

            ImagePanel checkered = new ImagePanel(handle, systemProvider);
            checkered.AddBinding(new DataBinding("UIIsVisible", "HideNonZoomTool", systemProvider));
            // The checkerboard is hidden while HideNonZoomTool is true.
            checkered.DataBindings[0].DataConverter = new BoolNegateConverter();
            checkered.ImageFillOptions = AspectRatioFillOptions.Fill;
            AddChild(checkered);

            onionSkinImage = new ImagePanel(systemProvider);
            onionSkinImage.AddBinding(new DataBinding("UIIsVisible", "HideNonZoomTool", systemProvider));
            // The converter goes on index 0, the HideNonZoomTool binding. The OnionSkinActive
            // binding added below has no converter.
            onionSkinImage.DataBindings[0].DataConverter = new BoolNegateConverter();
            onionSkinImage.ImageFillOptions = AspectRatioFillOptions.Fill;
            onionSkinImage.BlendState = CaldaTra.Graphics.DrawCommandBase.BlendState.AlphaBlend;
            // White at .3 alpha, combined with alpha blending, draws the onion skin as a faint
            // overlay.
            onionSkinImage.ImageColor = new Color(Color.White, .3f);
            onionSkinImage.AddBinding(new DataBinding("UIIsVisible", "OnionSkinActive", systemProvider));

            imageToDraw = new ImagePanel(systemProvider);
            imageToDraw.ImageFillOptions = AspectRatioFillOptions.Fill;

            previewImage = new ImagePanel(systemProvider);
            previewImage.ImageFillOptions = AspectRatioFillOptions.Fill;

            inProgressPixels = new List<Point>();

            AddChild(onionSkinImage);
            AddChild(imageToDraw);
            AddChild(previewImage);
        }

        /// <summary>
        /// Only this constructor sets model. It forwards the three events to the model's handlers
        /// and subscribes to texture changes.
        /// </summary>
        public ClickableImagePanel(ClickableImagePanelModel model, ISystemProvider systemProvider) : this(systemProvider)
        {
            this.model = model;
            this.model.TextureChanged += Model_TextureChanged;
            ImageClicked += this.model.ClickablePanel_ImageClicked;
            ImageDragged += this.model.ClickablePanel_ImageDragged;
            ImageReleased += this.model.ClickablePanel_ImageReleased;
        }

        private void Model_TextureChanged(object sender, EventArgs e)
        {
            // The frame and onion-skin panels show the same texture and differ only in source
            // rectangle, so the onion skin shows the previous frame from that texture.
            ObjectHandle<STexture> image = model.CurrentAnimationFrameSourceTexture;
            ObjectHandle<STexture> onionSkin = model.CurrentAnimationFrameSourceTexture;

            imageToDraw.Image = image;
            onionSkinImage.Image = onionSkin;

            // Source rectangles are updated only while the texture is valid. Otherwise the panels
            // keep their old rectangles.
            if (image != null && image.ReferenceIsValid)
            {
                imageToDraw.ImageSource = model.CurrentAnimationFrameSourceRectangle;
                onionSkinImage.ImageSource = model.PreviousFrameRectangleForOnionSkin;
            }

            var previewImagepass = model.PreviewTexture;
            previewImage.Image = previewImagepass;

            if (previewImagepass != null && previewImagepass.ReferenceIsValid)
            {
                // The preview shows the whole preview texture.
                previewImage.ImageSource = new Rectangle(0, 0, previewImagepass.Ref.Width, previewImagepass.Ref.Height);
            }
        }

        /// <summary>
        /// Pending gestures are drained first, so a pinch can mark the input handled and stop
        /// drawing. After that, press, release and move are checked in that order within the same
        /// call.
        /// </summary>
        public override void HandleInput(IInputSystem input, List<ScreenPressIdLocation> gatheredPresses, float deltaSeconds, RectangleFloat clippedInputRegion, ref Dictionary<int, bool> directlyOverFound)
        {
            base.HandleInput(input, gatheredPresses, deltaSeconds, clippedInputRegion, ref directlyOverFound);

            // Stops if the input was already consumed, for example by the base class, or if there
            // is no touch.
            if (input.Handled) return;
            if (gatheredPresses.Count == 0) return;

            // Only the first press's position is used for drawing.
            Vector2 relativePosition = gatheredPresses[0].RelativeToUIPressLocation;
            Vector2 realToSafe = gatheredPresses[0].RelativeToRootUIPressLocation;

            // ReadGesture removes each sample as it is read, so this loop consumes every gesture
            // queued since the last call.
            while (TouchPanel.IsGestureAvailable)
            {
                GestureSample gesture = TouchPanel.ReadGesture();

                Vector2 vectorDelta = gesture.Position - gesture.Position2;

                if (gesture.GestureType == GestureType.Pinch)
                {

                    var frame = model.CurrentAnimationFrameBaseRectangle;
                    var source = model.CurrentAnimationFrameSourceRectangle;

                    // These are fractions of the full frame. For a 32x32 frame at (0,0) showing a
                    // 16x16 source at (8,8), relativePixelLocation is (.25,.25) and
                    // sourcePercentage is (.5,.5).
                    var relativePixelLocation = ((new Vector2(source.X - frame.X, source.Y - frame.Y))
                        / new Vector2(frame.Width, frame.Height));

                    var sourcePercentage = new Vector2(source.Width, source.Height) / new Vector2(frame.Width, frame.Height);

                    var centerPointScreenSpace = new Vector2((gesture.Position.X + gesture.Position2.X) / 2,
                        (gesture.Position.Y + gesture.Position2.Y) / 2);

                    var pinchCenterWholeScreenSpaceConverted = CaldaTra.Engine.Input.MouseObject
                        .MousePositionToHomogenousScreenPosition(centerPointScreenSpace, systemProvider.GetSystem<IEngineSystem>().Engine);
                    // Flipping Y and mapping -1..1 onto 0..1 turns homogeneous (0,0) into (.5,.5)
                    // and (-1,1) into (0,0).
                    pinchCenterWholeScreenSpaceConverted.Y *= -1;
                    pinchCenterWholeScreenSpaceConverted += Vector2.One;
                    pinchCenterWholeScreenSpaceConverted /= 2f;

                    // Scales the screen fraction by the share of the frame that is visible. In the
                    // example above, a pinch at the screen centre gives (.25,.25).
                    var pinchCenterInFrameSpace = pinchCenterWholeScreenSpaceConverted * sourcePercentage;

                    // On the first Pinch sample of a gesture, this records the finger distance,
                    // the pinch midpoint and the centre of the visible area. In the example, that
                    // centre is .25 + .5/2 = .5.
                    if (previousDelta == 0)
                    {
                        previousDelta = vectorDelta.Length();
                        frameSpacePercOriginalMidpoint = pinchCenterInFrameSpace;

                        //where the center of the texture is in "texture percentage where the origin is 0,0 and relativePosition + source percentages" math.
                        originalCenterOfFrame = relativePixelLocation + sourcePercentage / 2f;

                        originalOffsetOfZoomCenterFromRealCenterInFrameSpace = relativePixelLocation + sourcePercentage / 2;
                    }

                    // Zoom scales with finger distance relative to where the pinch began. Starting
                    // at zoom 1 with fingers 100 apart, 250 apart gives 2.5, and 500 apart gives
                    // 5, which is clamped to 4.
                    float newZoom = (initialZoomLevel / previousDelta) * vectorDelta.Length();

                    newZoom = Math.Max(1f, newZoom);
                    newZoom = Math.Min(4f, newZoom);

                    var originalRelativeToHere = originalOffsetOfZoomCenterFromRealCenterInFrameSpace - pinchCenterWholeScreenSpaceConverted;

                    var originalvsNow = originalOffsetOfZoomCenterFromRealCenterInFrameSpace - pinchCenterInFrameSpace;

                    // This equals the visible centre plus the start midpoint minus the current
                    // midpoint. If the midpoint has not moved, the centre recorded on the first
                    // sample is requested.
                    var desiredPointInFrameSpace = frameSpacePercOriginalMidpoint + originalvsNow;

                    // Zoom and centre are stored on both this panel and the model before
                    // SetZoomLevel applies them.
                    currentZoomLevel = newZoom;
                    model.lastZoomLevel = newZoom;
                    model.lastCenterPoint = desiredPointInFrameSpace;
                    model.ZoomPanelActive = true;
                    model.SetZoomLevel(newZoom, desiredPointInFrameSpace);

                    input.Handled = true;
                    // Moves and releases are ignored until a new press sets this again.
                    lastPressWasInControl = false;
                    gestureActive = true;
                }
                else if (gesture.GestureType == GestureType.PinchComplete)
                {
                    gestureEnding = true;
                    gestureActive = false;
                    frameSpacePercOriginalMidpoint = Vector2.Zero;

                    originalCenterOfFrame = Vector2.Zero;
                    originalOffsetOfZoomCenterFromRealCenterInFrameSpace = Vector2.Zero;

                    // The next pinch continues from the zoom reached now. Resetting previousDelta
                    // to 0 makes that pinch record fresh starting values.
                    initialZoomLevel = currentZoomLevel;
                    previousDelta = 0;

                    model.ZoomPanelActive = false;

                    input.Handled = true;

                    // Discards any stroke pixels collected before the pinch.
                    inProgressPixels.Clear();
                }
            }

            // Fingers on the screen during a pinch never draw.
            if (gestureActive)
                return;

            ScreenLocationPressedArgs pressArgs;
            if (UIInputHelper.TryGetScreenLocationPressed(this, true, input, relativePosition, realToSafe, clippedInputRegion, out pressArgs))
            {
                lastPressWasInControl = true;
                // Seeds move tracking with the press location so the first move is compared
                // against it.
                previousMovedRelativeLocation = pressArgs.ScreenPress;

                HandleClickEvent(relativePosition);
            }

            ScreenLocationReleasedArgs releasedArgs;
            // A release counts only for a stroke that began with a press inside this control.
            if (UIInputHelper.TryGetScreenLocationReleased(this, false, input, relativePosition, realToSafe, clippedInputRegion, out releasedArgs) && lastPressWasInControl)
            {
                // After a pinch, the release is handled only when one press remains. With more
                // presses, nothing happens and the flags stay as they are.
                if(gestureEnding)
                {
                    if(gatheredPresses.Count == 1)
                    {
                        gestureEnding = false;
                        // The list is cleared before HandleReleaseEvent runs, so this release
                        // carries an empty pixel list.
                        inProgressPixels.Clear();
                        lastPressWasInControl = false;
                        HandleReleaseEvent(relativePosition);
                        return;
                    }
                }
                else
                {
                    lastPressWasInControl = false;
                    HandleReleaseEvent(relativePosition);

                    inProgressPixels.Clear();
                }
            }

            ScreenLocationMovedArgs movedArgs;
            // lastPressWasInControl is checked first, so no move is read for strokes that did not
            // start in this control.
            if (lastPressWasInControl && UIInputHelper.TryGetScreenLocationMoved(
                this, false, input, relativePosition, realToSafe, clippedInputRegion, ref previousMovedRelativeLocation, out movedArgs))
            {
                HandleMovedEvent(movedArgs);
            }
        }

        /// <summary>
        /// A pixel is added only when the move crosses into a different pixel, so consecutive moves
        /// within one pixel add no duplicates.
        /// </summary>
        private void HandleMovedEvent(ScreenLocationMovedArgs movedArgs)
        {
            if (imageToDraw.Image != null && imageToDraw.Image.ReferenceIsValid)
            {
                Point previousPixel = GetClickedPixel(imageToDraw.Image, imageToDraw.ImageSource, movedArgs.PreviousPosition.RelativeToUIPressLocation);
                Point currentPixel = GetClickedPixel(imageToDraw.Image, imageToDraw.ImageSource, movedArgs.CurrentPosition.RelativeToUIPressLocation);

                if(previousPixel != currentPixel)
                {
                    inProgressPixels.Add(currentPixel);

                    if(ImageDragged != null)
                    {
                        // The args hold the inProgressPixels list itself, so they see later
                        // additions and the clear at the end of the stroke.
                        ImageDragged(this, new ClickableImageDraggedEventArgs(inProgressPixels, currentPixel));
                    }
                }
            }
        }

        /// <summary>
        /// Starts the stroke with the pressed pixel. Nothing is recorded or raised when no valid
        /// image is set.
        /// </summary>
        private void HandleClickEvent(Vector2 relativePosition)
        {
            if (imageToDraw.Image != null && imageToDraw.Image.ReferenceIsValid)
            {
                Point pixel = GetClickedPixel(imageToDraw.Image, imageToDraw.ImageSource, relativePosition);
                inProgressPixels.Add(pixel);

                if (ImageClicked != null)
                {
                    ImageClicked(this, new ClickableImageClickedEventArgs(pixel));
                }
            }
        }

        private void HandleReleaseEvent(Vector2 relativePosition)
        {
            if (imageToDraw.Image != null && imageToDraw.Image.ReferenceIsValid)
            {
                Point pixel = GetClickedPixel(imageToDraw.Image, imageToDraw.ImageSource, relativePosition);

                if (ImageReleased != null)
                {
                    ImageReleased(this, new ClickableImageReleasedEventArgs(inProgressPixels, pixel));
                }
            }
        }

        /// <summary>
        /// Maps a position in control units to a texture pixel inside the source rectangle. For a
        /// 200x200 control, a touch at (50,100) and a 16x16 source at (8,8), hit is (4,8) and the
        /// pixel is (12,16). The int casts truncate, and the method returns (-1,-1) when there is
        /// no valid texture.
        /// </summary>
        private Point GetClickedPixel(ObjectHandle<STexture> texture, Rectangle src, Vector2 uiRelativePos)
        {
            if(texture != null && texture.ReferenceIsValid)
            {
                STexture image = texture.Ref;
                Vector2 within = new Vector2(src.Width, src.Height);
                Vector2 uiSizePerc = new Vector2(uiRelativePos.X / ActualWidth, uiRelativePos.Y / ActualHeight);

                Vector2 hit = within * uiSizePerc;
                return new Point((int)hit.X + src.X, (int)hit.Y + src.Y);
            }
            return new Point(-1,-1);
        }

        /// <summary>
        /// Removes the three forwarding handlers added by the model constructor, after the base
        /// cleanup runs.
        /// </summary>
        public override void HandleAssetUnloaded()
        {
            base.HandleAssetUnloaded();

            ImageClicked -= model.ClickablePanel_ImageClicked;
            ImageDragged -= model.ClickablePanel_ImageDragged;
            ImageReleased -= model.ClickablePanel_ImageReleased;
        }
    }

    public class ClickableImageClickedEventArgs : EventArgs
    {
        public Point Pixel { get; set; }

        public ClickableImageClickedEventArgs(Point pixel)
        {
            Pixel = pixel;
        }
    }

    /// <summary>
    /// The panel appends CurrentPixel to PreviousPixels before raising this event.
    /// </summary>
    public class ClickableImageDraggedEventArgs : EventArgs
    {
        public List<Point> PreviousPixels { get; set; }
        public Point CurrentPixel { get; set; }

        public ClickableImageDraggedEventArgs(List<Point> previousPixels, Point currentPixel)
        {
            PreviousPixels = previousPixels;
            CurrentPixel = currentPixel;
        }
    }

    /// <summary>
    /// Pixel is the release point. The panel does not add it to PreviousPixels.
    /// </summary>
    public class ClickableImageReleasedEventArgs : EventArgs
    {
        public List<Point> PreviousPixels { get; set; }
        public Point Pixel { get; set; }

        public ClickableImageReleasedEventArgs(List<Point> previousPixels, Point pixel)
        {
            PreviousPixels = previousPixels;
            Pixel = pixel;
        }
    }
}
