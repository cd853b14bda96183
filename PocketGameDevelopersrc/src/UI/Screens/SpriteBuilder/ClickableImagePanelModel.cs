/*
 * View model for a pixel sprite editor screen. It holds the chosen animation, frame, color and
 * tool, and routes pointer input to a ToolBox that paints into the frame's atlas texture and into
 * a separate preview texture. SetImage builds the animation collection from an entity and selects
 * an animation. SetCurrentAnimation then calls SetCurrentAnimationFrame, which computes the zoomed
 * source window, prepares the preview texture, rebinds the ToolBox and raises TextureChanged.
 * Press, drag and release events set a ClickState of start, drag or finish before passing the
 * pixel on. The back button resaves every atlas and animation used before leaving, so
 * TransitionedToWithIntent and SetImage must both have run first.
 */
using System;
using CaldaTra.Structures;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using Microsoft.Xna.Framework.Graphics;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models;
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.Graphics;


namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    /// <summary>
    /// Acts as the screen's transition data context, so it receives the ScreenManager through
    /// TransitionedToWithIntent and uses it later to navigate back.
    /// </summary>
    public class ClickableImagePanelModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        //VARIABLES
        public delegate void ColorChangedCallBack(object sender, ColorPaletteColorChangedArgs e);
        public delegate void ToolChangedCallBack(object sender, BrushType e);
        public enum BrushType { Brush, Eraser, FillBucket, EyeDrop, ColorReplace, Line, Move, Select, Circle, Square, Undo, Redo, Reflect, Rotate, Copy, Paste };
        /// <summary>
        /// Local setting key that stores grid visibility as the text "true" or "false". The
        /// constructor reads it and TogglePixelGridVisiblity writes it.
        /// </summary>
        public const string spriteEditorGridStateString = "spriteEditorGridStateString";
        int currentPencilIndex = 1;
        int currentEraseIndex = 1;
        /// <summary>
        /// Commands hold one-shot actions and Brushes hold persistent tools; each maps a BrushType
        /// to an icon name. Each dictionary feeds its own ToolsPanelVM, and ToolButtonClicked tells
        /// the two groups apart by BrushType.
        /// </summary>
        public Dictionary<BrushType, string> Commands = new Dictionary<BrushType, string>();
        public Dictionary<BrushType, string> Brushes = new Dictionary<BrushType, string>();
        public event EventHandler TextureChanged;
        public event EventHandler ColorChanged;
        public event EventHandler ColorPaletteChanged;
        public event EventHandler BrushChanged;
        public event EventHandler CommandEventClicked;
        public event EventHandler setTutorialOff;
        public event EventHandler AnimationsCollectionChanged;
        /// <summary>
        /// Zoom and center remembered by SetZoomLevel and reapplied when another frame is picked.
        /// It stays 0 until SetCurrentAnimation sets it to 1, and while it is 0,
        /// NewAnimationFrameSelected does not change the frame.
        /// </summary>
        public float lastZoomLevel { get;  internal set; }

        NotifyingList<SpriteEditorAnimationModel> notifyListForFramePanel;
        private bool hideNonZoomTool;
        private bool zoomPanelActive;
        /// <summary>
        /// Backing field of PixelGridVisible.
        /// </summary>
        private bool checkboardBackgroundVisible;
        private bool onionSkinActive;
        /// <summary>
        /// Backing field of PreviewModeDisabled.
        /// </summary>
        private bool previewModeEnabled;
        int colorPaletteIndex;
        /// <summary>
        /// Phase of the current press. DrawImageChange passes it to the ToolBox together with the
        /// pixel.
        /// </summary>
        private ClickState ClickState;
        private ToolBox Toolbox;
        private ISystemProvider loadedGame;
        /// <summary>
        /// Assigned from outside this class. SetCurrentAnimationFrame resizes it to the zoom window
        /// only when it is not null.
        /// </summary>
        internal DrawGridForControl gridAccess;
        private TransitionIntent SourceIntent;
        private ScreenManager ScreenManager;
        private ISystemProvider systemProvider;
        private bool hideNonZoomTools;
        //PROPERTIES
        public EntityBase SourceEntity { get; set; }
        public SpriteEditorAnimationCollectionModel CurrentAnimationsCollection { get; private set; }
        public SpriteEditorAnimationModel CurrentAnimation { get; private set; }
        /// <summary>
        /// Holds only the current animation, because SetCurrentAnimation clears it and adds one
        /// item. Setting a new list raises a change notification for the frame panel.
        /// </summary>
        public NotifyingList<SpriteEditorAnimationModel> NotifyListForFramePanel
        {
            get { return notifyListForFramePanel; }
            set {
                notifyListForFramePanel = value;
                NotifyPropertyChange("NotifyListForFramePanel");
            }
        }
        public SpriteEditorAnimationFrameModel CurrentAnimationFrame { get; private set; }
        public ObjectHandle<CaldaTra.Engine.ContentTypes.STexture> CurrentAnimationFrameSourceTexture { get; private set; }
        /// <summary>
        /// Atlas rectangle of the frame that CurrentAnimation.GetOnionSkinFrameIndex picks for the
        /// current frame.
        /// </summary>
        public Rectangle PreviousFrameRectangleForOnionSkin { get; private set; }
        /// <summary>
        /// Square zoom window in atlas coordinates, whose side is derived from the zoom level. At
        /// zoom 1 it covers the whole frame.
        /// </summary>
        public Rectangle CurrentAnimationFrameSourceRectangle { get; private set; }
        /// <summary>
        /// The whole frame's rectangle in the atlas; its width is the side length used in the zoom
        /// math.
        /// </summary>
        public Rectangle CurrentAnimationFrameBaseRectangle { get; private set; }
        /// <summary>
        /// Transparent overlay sized to the zoom window. It is cleared on every frame change and is
        /// recreated only when missing, invalid or a different size.
        /// </summary>
        public ObjectHandle<CaldaTra.Engine.ContentTypes.STexture> PreviewTexture { get; private set; }
        public ISystemProvider LoadedGame { get { return loadedGame; } }
        public Color CurrentColor { get; private set; }
        public BrushType CurrentBrushType { get; set; }
        private Tuple<int, int> SpriteStartPoint { get; set; }
        private Tuple<int, int> PreviewSpriteStartPoint { get; set; }
        private Tuple<int, int> ZoomTopCorner { get; set; }
        private float ZoomLevel { get; set; }
        public bool HideNonZoomTool
        {
            get
            {
                return hideNonZoomTool;
            }
            set
            {
                hideNonZoomTool = value;
                NotifyPropertyChange("HideNonZoomTool");
            }
        }
        public bool ZoomPanelActive
        {
            get
            {
                return zoomPanelActive;
            }
            set
            {
                zoomPanelActive = value;
                NotifyPropertyChange("ZoomPanelActive");
            }
        }
        public bool PixelGridVisible
        {
            get
            {
                return checkboardBackgroundVisible;
            }
            set
            {
                checkboardBackgroundVisible = value;
                NotifyPropertyChange("PixelGridVisible");
            }
        }
        public bool OnionSkinActive
        {
            get
            {
                return onionSkinActive;
            }
            set
            {
                onionSkinActive = value;
                NotifyPropertyChange("OnionSkinActive");
            }
        }
        public bool PreviewModeDisabled
        {
            get
            {
                return previewModeEnabled;
            }
            set
            {
                previewModeEnabled = value;
                NotifyPropertyChange("PreviewModeDisabled");
            }
        }
        public string prefabName { get; private set; }
        public ToolsPanelVM commandTools { get; private set; }
        public ToolsPanelVM brushTools { get; private set; }
        public ZoomPanelVm zoomVM { get; private set; }
        public Vector2 lastCenterPoint { get; internal set; }

        //CONSTRUCTORS
        public ClickableImagePanelModel(ISystemProvider systemProvider, string prefabName)
        {
            // Starts true; ToggleViewTool flips this flag together with the pixel grid.
            PreviewModeDisabled = true;
            this.systemProvider = systemProvider;
            this.prefabName = prefabName;
            CurrentBrushType = BrushType.Brush;
            colorPaletteIndex = 16; //Black
            CurrentColor = Color.Black;
            SpriteStartPoint = null;
            PreviewSpriteStartPoint = null;
            // No press is in progress until the first ImageClicked sets ClickState to start.
            ClickState = ClickState.open;
            ZoomTopCorner = new Tuple<int, int>(0, 0);
            ZoomLevel = 1;
            // Keys added to Commands are the ones ToolButtonClicked runs at once instead of
            // selecting them as the active tool.
            Commands.Add(BrushType.Undo, "sprTool_undo");
            Commands.Add(BrushType.Redo, "sprTool_redo");
            Commands.Add(BrushType.Reflect, "sprTool_reflect");
            Commands.Add(BrushType.Rotate, "bars");
            Commands.Add(BrushType.Copy, "sprTool_copy");
            Commands.Add(BrushType.Paste, "sprTool_paste");
            Brushes.Add(BrushType.Brush, "sprTool_brush");
            Brushes.Add(BrushType.Eraser, "sprTool_eraser");
            Brushes.Add(BrushType.FillBucket, "sprTool_bucket");
            Brushes.Add(BrushType.Line, "sprTool_draw_line");
            Brushes.Add(BrushType.Circle, "sprTool_circle");
            Brushes.Add(BrushType.Move, "sprTool_move");
            Brushes.Add(BrushType.Square, "sprTool_box");
            Brushes.Add(BrushType.Select, "sprTool_select");
            Brushes.Add(BrushType.ColorReplace, "sprTool_color_replace");
            Brushes.Add(BrushType.EyeDrop, "sprTool_eyedrop");

            // Both panels get this model so that clicks on their buttons reach ToolButtonClicked.
            commandTools = new ToolsPanelVM(Commands, systemProvider, this);
            brushTools = new ToolsPanelVM(Brushes, systemProvider, this);
            zoomVM = new ZoomPanelVm(this);
            // At this point no frame is set, so the ToolBox is created with null textures and an
            // empty rectangle. SetCurrentAnimationFrame later rebinds it through the else branch
            // of UpdateToolbox.
            UpdateToolbox();
            //Load a default grid state
            IFileSystemAccessor accessor = systemProvider.GetSystem<IFileSystemAccessor>();
            string setting = accessor.GetLocalSetting(spriteEditorGridStateString);
            // An empty or missing setting defaults to visible. Convert.ToBoolean accepts only
            // "true" or "false" (ignoring case and surrounding spaces) and throws FormatException
            // on any other text.
            if (!String.IsNullOrEmpty(setting))
            {
                PixelGridVisible = Convert.ToBoolean(setting);
            }
            else
            {
                PixelGridVisible = true;
            }
            OnionSkinActive = false;
            // The setter raises NotifyListForFramePanel, so a bound frame panel sees the empty
            // list before any animation is loaded.
            NotifyListForFramePanel = new NotifyingList<SpriteEditorAnimationModel>();
            ZoomPanelActive = false;
        }

        //METHODS
        public void ToolButtonClicked(BrushType tool)
        {
            // Undo, Redo, Copy, Paste, Rotate and Reflect act immediately and leave the selected
            // tool unchanged. Any other value is handed to SetTool as the new drawing tool.
            if (tool == BrushType.Undo)
            {
                Toolbox.Undo();
            }
            else if (tool == BrushType.Redo)
            {
                Toolbox.Redo();
            }
            else if (tool == BrushType.Copy)
            {
                Toolbox.Copy();
            }
            else if (tool == BrushType.Paste)
            {
                Toolbox.Paste();
            }
            else if (tool == BrushType.Rotate)
            {
                Toolbox.Rotate();
            }
            else if (tool == BrushType.Reflect)
            {
                Toolbox.Reflect();
            }
            else
            {
                Toolbox.SetTool(tool);
            }
        }
        //ACTION EVENT ACTIONS
        public void UI_BackButtonClicked(object sender, System.EventArgs e)
        {
            IAssetCacheSystem source = loadedGame.GetSystem<IAssetCacheSystem>();
            IFilePathSystem pathSystem = loadedGame.GetSystem<IFilePathSystem>();
            IFileSystemAccessor fileReader = loadedGame.GetSystem<IFileSystemAccessor>();
            // Everything is saved before leaving the screen, so edits are written even though the
            // back transition gives no prompt; a move not yet committed is committed first.
            Toolbox.CleanUp();
            SaveAllAnimations();
            // ScreenManager is only assigned in TransitionedToWithIntent, so that call must come
            // before the back button is used.
            ScreenManager.TransitionBack(null, null, true);
        }
        public void ZoomButtonClicked(object sender, EventArgs e)
        {
            // Same toggle as toggleZoomPanel; the property setter raises the change notification.
            ZoomPanelActive = !zoomPanelActive;
        }
        public void SetImage(EntityBase sourceEntity, ISystemProvider gameForImage)
        {
            this.loadedGame = gameForImage;
            this.SourceEntity = sourceEntity;
            // The collection is built from the entity, the game being edited and the editor's own
            // provider. loadedGame must be set first, because the frame methods fetch the asset
            // cache from it.
            CurrentAnimationsCollection = new SpriteEditorAnimationCollectionModel(sourceEntity, gameForImage, systemProvider, this);
            // Index 1 is taken as the starting animation, so the collection must hold at least two
            // entries.
            SpriteEditorAnimationModel animModel = CurrentAnimationsCollection.AllAnimations[1];
            SetCurrentAnimation(animModel);
        }
        public void NewAnimationFrameSelected(SpriteEditorAnimationFrameModel e)
        {
            // CleanUp runs before the frame switch so the ToolBox finishes any pending operation
            // on the old frame.
            Toolbox.CleanUp();
            if (lastZoomLevel != 0)
            {
                SetCurrentAnimationFrame(e, lastZoomLevel, lastCenterPoint);
            }
        }
        public void SetCurrentAnimation(SpriteEditorAnimationModel spriteAnimation)
        {
            CurrentAnimation = spriteAnimation;
            // The list is cleared and refilled with the single current animation, which the frame
            // panel then displays.
            NotifyListForFramePanel.Clear();
            NotifyListForFramePanel.Add(CurrentAnimation);
            SpriteEditorAnimationFrameModel firstFrame = spriteAnimation.AnimationFrames[0];
            // Zoom resets to 1 for a new animation. The center (0,0) gives the same window as
            // (0.5,0.5) at zoom 1, because the top corner clamps to 0 and the window spans the
            // full side.
            lastZoomLevel = 1;
            lastCenterPoint = new Vector2(0, 0);
            SetCurrentAnimationFrame(firstFrame);
        }
        public void SetZoomLevel(float zoomLevel, Vector2 percSpaceMidPoint)
        {
            // The zoom and center are stored so that NewAnimationFrameSelected can reapply them to
            // the next frame.
            lastZoomLevel = zoomLevel;
            lastCenterPoint = percSpaceMidPoint;
            SetCurrentAnimationFrame(CurrentAnimationFrame, zoomLevel, percSpaceMidPoint);
        }
        public void SaveAllAnimations()
        {
            // A set is used because several frames can share one atlas; each atlas is resaved once
            // however many frames point to it.
            HashSet<SpriteAtlas> savedAtlasses = new HashSet<SpriteAtlas>();
            NotifyingList<SpriteEditorAnimationModel> localList = CurrentAnimationsCollection.AllAnimations;
            foreach (SpriteEditorAnimationModel editorModel in localList)
            {
                // Animations flagged isBlankForAdd are skipped here and again when animations are
                // resaved below.
                if (!editorModel.isBlankForAdd)
                {
                    NotifyingList<SpriteEditorAnimationFrameModel> frameModels = editorModel.AnimationFrames;
                    foreach (SpriteEditorAnimationFrameModel frameModel in frameModels)
                    {
                        var rawAnimFrame = frameModel.RawSpriteAnimationFrame;
                        var gameSrcAtlas = rawAnimFrame.FrameImage.Ref.SourceAtlas;
                        savedAtlasses.Add(gameSrcAtlas);
                    }
                }
            }

            IAssetCacheSystem assetSystem = loadedGame.GetSystem<IAssetCacheSystem>();
            foreach (SpriteAtlas savingAtlas in savedAtlasses)
            {
                // Atlases are resaved first, then each animation, and finally SaveGame is called
                // once.
                assetSystem.ResaveAsset(savingAtlas, false);
            }
            foreach (SpriteEditorAnimationModel editorModel in localList)
            {
                if (!editorModel.isBlankForAdd)
                {
                    assetSystem.ResaveAsset(editorModel.RawAnimation, false);
                }
            }
            assetSystem.SaveGame();
        }
        public void SetCurrentAnimationFrame(SpriteEditorAnimationFrameModel spriteAnimationFrame)
        {
            // Opens the frame at zoom 1 centred on the middle, which makes the window the whole
            // frame.
            SetCurrentAnimationFrame(spriteAnimationFrame, 1, new Vector2(0.5f, 0.5f));
        }
        public void SetCurrentAnimationFrame(SpriteEditorAnimationFrameModel spriteAnimationFrame, float zoomLevel, Vector2 percSpaceMidPoint)
        {
            // The onion skin flag is read now and assigned again near the end. That second
            // assignment raises OnionSkinActive after PreviousFrameRectangleForOnionSkin has
            // changed, and that property has no notification of its own.
            bool onionSkin = OnionSkinActive;
            ZoomLevel = zoomLevel;
            // Any zoom other than 1 hides the command tools that belong to the unzoomed view.
            if (ZoomLevel != 1)
            {
                //hide
                HideNonZoomTool = true;
                commandTools.HideNonZoomTools(true);
            }
            else
            {
                //show
                HideNonZoomTool = false;
                commandTools.HideNonZoomTools(false);
            }

            CurrentAnimationFrame = spriteAnimationFrame;
            IAssetCacheSystem cache = loadedGame.GetSystem<IAssetCacheSystem>();
            // A handle to the atlas texture that holds this frame. The ToolBox draws into it
            // through the source rectangle.
            var texture = cache.RequestHandleForAsset(spriteAnimationFrame.FrameImage.SourceAtlas.Texture.Ref);
            CurrentAnimationFrameSourceTexture = texture;

            int currentFrameIndex = CurrentAnimation.GetOnionSkinFrameIndex(CurrentAnimationFrame);
            var previousFrame = CurrentAnimation.AnimationFrames[currentFrameIndex];
            PreviousFrameRectangleForOnionSkin = previousFrame.FrameImage.SourceRectangle;

            CurrentAnimationFrameBaseRectangle = CurrentAnimationFrame.FrameImage.SourceRectangle;

            // Only the width is used, so the window is a square of that side. For width 32 and
            // zoom 4, 1/4 × 32 gives 8 pixels and a half side of 4. Zoom 0.5 gives 64, which is
            // clamped to 32. Zoom 100 gives 0.32, which truncates to 0 and is raised to the
            // minimum of 2.
            int sideLength = CurrentAnimationFrameBaseRectangle.Width;
            float zoomOneSize = 1 / zoomLevel;
            float finalPixelsSize = zoomOneSize * sideLength;
            int finalCoords = (int)finalPixelsSize;
            if (finalCoords < 2)
            {
                finalCoords = 2;
            }
            else if (finalCoords > sideLength)
            {
                finalCoords = sideLength;
            }
            int minFinalCoords = finalCoords / 2;

            Vector2 scaledVector = new Vector2(CurrentAnimationFrameBaseRectangle.Width, CurrentAnimationFrameBaseRectangle.Height);
            // The centre is given as fractions of the frame. (0.5,0.5) on a 32×32 frame gives a
            // midpoint of (16,16), and with a half side of 4 the top corner is (12,12).
            Vector2 coordsX = percSpaceMidPoint * scaledVector;
            Point midPoint = new Point((int)coordsX.X, (int)coordsX.Y);
            Point topCornerFreePosition = new Point(midPoint.X - minFinalCoords, midPoint.Y - minFinalCoords);

            // Clamping keeps the window inside the frame. A centre of (1,1) with side 8 gives a
            // corner of (28,28), and 28+8=36 exceeds 32, so the corner shifts back by 4 to
            // (24,24). Both axes are checked against the width.
            if (topCornerFreePosition.X < 0)
            {
                topCornerFreePosition.X = 0;
            }
            if (topCornerFreePosition.Y < 0)
            {
                topCornerFreePosition.Y = 0;
            }
            int xX = topCornerFreePosition.X + finalCoords;
            int yY = topCornerFreePosition.Y + finalCoords;
            if (xX > sideLength)
            {
                topCornerFreePosition.X -= (xX - sideLength);
            }
            if (yY > sideLength)
            {
                topCornerFreePosition.Y -= (yY - sideLength);
            }

            // The window is moved from frame-relative to atlas coordinates by adding the frame's
            // left and top edges.
            int xL = spriteAnimationFrame.FrameImage.SourceRectangle.Left + topCornerFreePosition.X;
            int xT = spriteAnimationFrame.FrameImage.SourceRectangle.Top + topCornerFreePosition.Y;
            CurrentAnimationFrameSourceRectangle = new Rectangle(xL, xT, finalCoords, finalCoords);
            if (onionSkin == true) { OnionSkinActive = true; } else { OnionSkinActive = false; }

            // The zoom panel gets the window as fractions of the frame. A side of 8 on 32 gives
            // 0.25, and a corner of (24,24) gives 0.75 on each axis.
            float xZoomSelectionSize = (float)finalCoords / (float)sideLength;
            Vector2 xPosSelection = new Vector2(topCornerFreePosition.X, topCornerFreePosition.Y) / new Vector2(CurrentAnimationFrameBaseRectangle.Width, CurrentAnimationFrameBaseRectangle.Height);
            zoomVM.ZoomSelectionSize = xZoomSelectionSize;
            zoomVM.ZoomSelectionX = xPosSelection.X;
            zoomVM.ZoomSelectionY = xPosSelection.Y;

            int width = CurrentAnimationFrameSourceRectangle.Width;
            int height = CurrentAnimationFrameSourceRectangle.Height;
            if (PreviewTexture == null || !PreviewTexture.ReferenceIsValid)
            {
                // Point filtering keeps each texel a sharp block when it is scaled up, and Clamp
                // addressing stops sampling from wrapping past the edges.
                PreviewTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<CaldaTra.Engine.AssetManagement.TextureFactory>().CreateTexture(width, height, new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp));
            }
            else if (PreviewTexture.Ref.Width != CurrentAnimationFrameSourceRectangle.Width || PreviewTexture.Ref.Height != CurrentAnimationFrameSourceRectangle.Height)
            {
                PreviewTexture = systemProvider.GetSystem<IAssetFactorySystem>().AssetFactory<CaldaTra.Engine.AssetManagement.TextureFactory>().CreateTexture(width, height, new TextureSamplerKey(TextureFilter.Point, TextureAddressMode.Clamp));
            }
            // The preview is filled with transparent pixels so that nothing from the previous
            // frame or window remains in it.
            Color[] oldData = new Color[width * height];
            for (int i = 0; i < oldData.Length; i++)
            {
                oldData[i] = Color.Transparent;
            }
            PreviewTexture.Ref.SetColor(oldData);
            // CleanUp runs before the rebind so the ToolBox finishes its work on the old window
            // before it is pointed at the new textures and rectangle.
            Toolbox.CleanUp();
            UpdateToolbox();

            zoomVM.SetZoomFrame(CurrentAnimationFrame);

            if (gridAccess != null)
            {
                // The grid gets one cell per texel of the zoom window, so a zoom-4 window on a
                // 32-wide frame shows an 8×8 grid.
                gridAccess.NumColumns = width;
                gridAccess.NumRows = height;
            }

            if (TextureChanged != null)
            {
                // Raised with null event arguments; listeners read the new state from this model's
                // properties.
                TextureChanged(this, null);
            }
        }
        private void UpdateToolbox()
        {
            // The first call creates the ToolBox and registers the tool factories once. Every
            // later call only rebinds the frame rectangle and both textures.
            if (Toolbox == null)
            {
                Toolbox = new ToolBox(CurrentAnimationFrameSourceTexture, PreviewTexture, CurrentAnimationFrameSourceRectangle,
                    new ColorChangedCallBack(UIResponse_ColorPaletteColorChanged), this);
                Toolbox.SetColor(CurrentColor);
                Toolbox.AddFactory(BrushType.Brush, new DrawPointFactory());
                Toolbox.AddFactory(BrushType.Eraser, new DrawEraserFactory());
                Toolbox.AddFactory(BrushType.Line, new DrawLineFactory());
                Toolbox.AddFactory(BrushType.Circle, new DrawCircleFactory());
                Toolbox.AddFactory(BrushType.Square, new DrawSquareFactory());
                Toolbox.AddFactory(BrushType.FillBucket, new FillBucketFactory());
                Toolbox.AddFactory(BrushType.ColorReplace, new ReplaceColorFactory());
                Toolbox.AddFactory(BrushType.Select, new DrawSelectFactory());
                Toolbox.AddFactory(BrushType.Move, new MoveActionFactory());
            }
            else
            {
                Toolbox.SetFrame(CurrentAnimationFrameSourceRectangle);
                Toolbox.SetSourceTexture(CurrentAnimationFrameSourceTexture);
                Toolbox.SetPreviewTexture(PreviewTexture);
            }
        }
        public void DrawImageChange(Point sourcePoint)
        {
            // The ToolBox gets both the pixel and the press phase and acts on the phase it is
            // given.
            Toolbox.DrawImageChange(sourcePoint, ClickState);
        }

        //UI EVENTS ACTIONS
        public void ClickablePanel_ImageClicked(object sender, ClickableImageClickedEventArgs e)
        {
            Point destPerc = e.Pixel;
            // A new press marks the start phase before the pixel is passed on.
            this.ClickState = ClickState.start;
            DrawImageChange(destPerc);
        }
        public void ClickablePanel_ImageDragged(object sender, ClickableImageDraggedEventArgs e)
        {
            Point destPerc = e.CurrentPixel;
            // Each drag update is passed on with the drag phase.
            this.ClickState = ClickState.drag;
            DrawImageChange(destPerc);
        }
        public void ClickablePanel_ImageTwoFingerDragged(object sender, ClickableImageDraggedEventArgs e)
        {
        }
        public void ClickablePanel_ImageReleased(object sender, ClickableImageReleasedEventArgs e)
        {
            Point destPerc = e.Pixel;
            // The release sends the finish phase, which closes the stroke in the ToolBox.
            this.ClickState = ClickState.finish;
            DrawImageChange(destPerc);
        }
        public void UIResponse_ColorPaletteColorChanged(object sender, ColorPaletteColorChangedArgs e)
        {
            // The model and the ToolBox are kept on the same color, so a later stroke uses the one
            // just chosen.
            CurrentColor = e.NewColor;
            Toolbox.SetColor(CurrentColor);
            if (ColorChanged != null)
            {
                ColorChanged(this, null);
            }
        }

        public void toggleZoomPanel()
        {
            // Same effect as ZoomButtonClicked, written as a branch.
            if (zoomPanelActive)
            {
                ZoomPanelActive = false;
            }
            else
            {
                ZoomPanelActive = true;
            }
        }
        public void TogglePixelGridVisiblity(object sender, ScreenLocationClickedArgs e)
        {
            if (PixelGridVisible)
            {
                PixelGridVisible = false;
                // The new state is stored as text, which is the form the constructor reads back
                // with Convert.ToBoolean.
                systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting(spriteEditorGridStateString, "false");
            }
            else
            {
                PixelGridVisible = true;
                systemProvider.GetSystem<IFileSystemAccessor>().SetLocalSetting(spriteEditorGridStateString, "true");
            }
        }
        public void toggleOnionSkin(object sender, ScreenLocationClickedArgs e)
        {
            // Onion skin state is not stored, so it starts off again each time the constructor
            // runs.
            if (OnionSkinActive)
            {
                OnionSkinActive = false;
            }
            else
            {
                OnionSkinActive = true;
            }
        }
        public void ToggleViewTool(object sender, ScreenLocationClickedArgs e)
        {
            // Preview mode and the grid are switched together: turning preview on hides the grid
            // and turning it off shows it. The stored grid setting is not written here.
            if (PreviewModeDisabled)
            {
                PreviewModeDisabled = false;
                PixelGridVisible = false;
            }
            else
            {
                PreviewModeDisabled = true;
                PixelGridVisible = true;
            }
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // The ScreenManager is kept for UI_BackButtonClicked, which calls TransitionBack on
            // it.
            SourceIntent = intent;
            ScreenManager = screenManager;
        }

    }

    /// <summary>
    /// Carries the newly chosen color from the palette or the ToolBox to
    /// UIResponse_ColorPaletteColorChanged.
    /// </summary>
    public class ColorPaletteColorChangedArgs : EventArgs
    {
        public Color NewColor { get; set; }
        public ColorPaletteColorChangedArgs(Color newColor) : base()
        {
            this.NewColor = newColor;
        }
    }
}
