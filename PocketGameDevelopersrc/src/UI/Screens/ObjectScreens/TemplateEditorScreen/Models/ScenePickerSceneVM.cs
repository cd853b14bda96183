/*
 * Provides one view model per row in the picker's level and UI screen lists, bound to a list view.
 * Each copies its friendly name and icon from the business-layer metadata when it is built. The
 * level variant requests a new asset handle for the icon and uses a source rectangle at the origin
 * with the stored size. The screen variant copies the handle and rectangle as they are. Press
 * handlers skip input already marked handled, and otherwise forward the pressed button and its
 * DataContext to the parent ScenePickerModel, which tracks the selection.
 */
using System;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.Structures;
using CaldaTra.Engine.Systems;
using CaldaTra.Threading;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.LoadedGameModels;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    //used for the list view to display
    public class ScenePickerSceneVM : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Parent picker that receives the presses and owns the selection state.
        /// </summary>
        private ScenePickerModel ParentModel;
        private string sceneFriendlyName;
        private ObjectHandle<STexture> sceneIconTexture;
        private Rectangle sceneIconTextureSource;
        private string sceneType;
        public SceneMetadataBL SceneMetaData { get; private set; }

        #region Properties
        public String SceneFriendlyName
        {
            get { return sceneFriendlyName; }
            set { sceneFriendlyName = value; NotifyPropertyChange("SceneFriendlyName"); }
        }

        public ObjectHandle<STexture> SceneIconTexture
        {
            get { return sceneIconTexture; }
            private set { sceneIconTexture = value; NotifyPropertyChange("SceneIconTexture"); }
        }

        public Rectangle SceneIconTextureSource
        {
            get { return sceneIconTextureSource; }
            private set { sceneIconTextureSource = value; NotifyPropertyChange("SceneIconTextureSource"); }
        }

        #endregion

        public ScenePickerSceneVM(SceneMetadataBL bl, ScenePickerModel parentModel, ISystemProvider systemProvider)
        {
            ParentModel = parentModel;
            SceneMetaData = bl;
            SceneFriendlyName = SceneMetaData.SceneFriendlyName;
            
            // Levels without an icon keep a null texture handle and an empty source rectangle.
            if (SceneMetaData.SceneIconTexture != null)
            {
                SceneIconTexture = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(SceneMetaData.SceneIconTexture.Ref);
                // The rectangle keeps only the stored width and height and always starts at (0,
                // 0).
                SceneIconTextureSource = new Rectangle(0, 0, SceneMetaData.SceneIconTextureSource.Width, SceneMetaData.SceneIconTextureSource.Height);
            }
        }

        public void RootButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Set by ScenePickerModel.handleInputPressed, so the press does not select this level
            // row.
            if (e.InputSystem.Handled)
                return;

            var baseui = (Button)sender;
            // The row is read from the button's DataContext rather than this instance, so the
            // binding decides which level is selected.
            var seneMetaData = (ScenePickerSceneVM)baseui.DataContext;
            ParentModel.RespondToPressedEvent(seneMetaData, baseui);

        }
    }

    public class UIScreenPickerSceneVM : BasePropertyChangeNotifier
    {
        private ScenePickerModel ParentModel;
        private string sceneFriendlyName;
        private ObjectHandle<STexture> sceneIconTexture;
        private Rectangle sceneIconTextureSource;
        private string sceneType;
        public UIScreenMetaDataBL SceneMetaData { get; private set; }

        #region Properties
        public String SceneFriendlyName
        {
            get { return sceneFriendlyName; }
            set { sceneFriendlyName = value; NotifyPropertyChange("SceneFriendlyName"); }
        }

        public ObjectHandle<STexture> SceneIconTexture
        {
            get { return sceneIconTexture; }
            private set { sceneIconTexture = value; NotifyPropertyChange("SceneIconTexture"); }
        }

        public Rectangle SceneIconTextureSource
        {
            get { return sceneIconTextureSource; }
            private set { sceneIconTextureSource = value; NotifyPropertyChange("SceneIconTextureSource"); }
        }

        #endregion

        public UIScreenPickerSceneVM(UIScreenMetaDataBL bl, ScenePickerModel parentModel, ISystemProvider systemProvider)
        {
            ParentModel = parentModel;
            SceneMetaData = bl;
            SceneFriendlyName = SceneMetaData.SceneFriendlyName;
            // Unlike the level rows, the icon handle and source rectangle are taken as stored,
            // with no new asset request.
            SceneIconTexture = SceneMetaData.SceneIconTexture;
            SceneIconTextureSource = SceneMetaData.SceneIconTextureSource;
        }

        public void RootButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            // Same skip as the level rows, so a handled press selects no screen row.
            if (e.InputSystem.Handled)
                return;

            var baseui = (Button)sender;
            var seneMetaData = (UIScreenPickerSceneVM)baseui.DataContext;
            // Selecting a screen highlights its tile and shows the screen edit menu through the
            // parent.
            ParentModel.RespondToPressedEventForUI(seneMetaData, baseui);

        }
    }
}
