using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor.CameraEditor
{
    /// <summary>
    /// Backs the camera tab of the level's look editor: zoom, player following and Y distance of
    /// the level's following camera, with the edited level drawn live as a preview.
    /// </summary>
    public class CameraEditorModel : BasePropertyChangeNotifier
    {
        public bool isUIEdtior;

        public LevelEditorVM levelEditorModel;

        private ObjectHandle<C2DFollowingCamera> followingCamera;

        private ObjectHandle<Camera2D> camera;

        private string screenPromptPorperty;

        public string ScreenPromptPorperty
        {
            get { return screenPromptPorperty; }
            set { screenPromptPorperty = value; NotifyPropertyChange(nameof(ScreenPromptPorperty)); }
        }

        public float CameraZoomProperty
        {
            get { return camera == null ? 1f : camera.Ref.zoomLevelProperty.Value; }
            set
            {
                if (camera == null) return;
                camera.Ref.zoom(value);
                NotifyPropertyChange(nameof(CameraZoomProperty));
            }
        }

        public bool EnableCameraFollowing
        {
            get { return followingCamera != null && followingCamera.Ref.EnableCameraFollowing; }
            set
            {
                if (followingCamera == null) return;
                followingCamera.Ref.EnableCameraFollowing = value;
                NotifyPropertyChange(nameof(EnableCameraFollowing));
            }
        }

        /// <summary>
        /// Vertical distance the camera keeps from the player it follows: the following camera's
        /// YDif, which its side-scrolling follow keeps, and XYDif, which its plain
        /// follow keeps.
        /// </summary>
        public float CamearaYProperty
        {
            get { return followingCamera == null ? 0f : followingCamera.Ref.YDif.Y; }
            set
            {
                if (followingCamera == null) return;
                followingCamera.Ref.XYDif = new Vector2(followingCamera.Ref.XYDif.X, value);
                followingCamera.Ref.YDif = new Vector2(followingCamera.Ref.YDif.X, value);
                NotifyPropertyChange(nameof(CamearaYProperty));
            }
        }

        public CameraEditorModel(bool isUIEditor, LevelEditorVM levelEditorModel, ISystemProvider systemProvider)
        {
            this.isUIEdtior = isUIEditor;
            this.levelEditorModel = levelEditorModel;
            this.ScreenPromptPorperty = "Camera";

            // The level's camera is the entity carrying the following camera component.
            followingCamera = levelEditorModel.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<C2DFollowingCamera>();
            if (followingCamera != null)
            {
                camera = followingCamera.Ref.EntityHandle.Ref.GetComponent<Camera2D>();
            }
        }

        /// <summary>
        /// Runs and draws the edited level so the preview shows the camera changes.
        /// </summary>
        public void Update(GameTime time)
        {
            levelEditorModel.HandleGameUpdate(time);
            levelEditorModel.HandleGameDraw(time);
        }
    }
}
