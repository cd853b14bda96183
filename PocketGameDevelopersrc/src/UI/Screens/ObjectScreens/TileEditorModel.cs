/*
 * Builds an EntityTemplateModel from the tile's entity and name, then keeps the screen manager and
 * intent it is given on arrival. The back arrow's press handler swaps in the pressed image, and
 * its click handler tints the arrow white and goes back returning the stored intent.
 * TransitionedToWithIntent must run before any back click, because that click uses the screen
 * manager stored there.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    /// <summary>
    /// Tile variant of the overview; it saves nothing on leaving and ignores returned results.
    /// </summary>
    public class TileEditorModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Set only in the constructor here; the private setter keeps other classes from replacing
        /// it.
        /// </summary>
        public EntityTemplateModel entityTemplateModel { get; private set; }
        public string PrefabName;
        public bool AsNew;
        public ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        private ScreenManager ScreenManager;
        private TransitionIntent sourceIntent;
        public CollisionPropertyEditorModel CollisionModel;

        /// <summary>
        /// Setting it raises a change notification under this same name so bound views redraw the
        /// preview.
        /// </summary>
        public SpriteAnimation OverviewSpriteAnimation { get { return defaultSpriteAnimation; } set { defaultSpriteAnimation = value; NotifyPropertyChange("OverviewSpriteAnimation"); } }
        private SpriteAnimation defaultSpriteAnimation;

        public TileEditorModel(AvailableEntityVM templateEntity, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;

            // The name is read first because the template model below takes it as an argument.
            PrefabName = templateEntity.Entity.Ref.Name;
            AsNew = false;
            entityTemplateModel = new EntityTemplateModel(templateEntity.Entity.Ref, PrefabName, LoadedGameEngine, systemProvider);
        }

        public void BackArrowButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // The cast expects the arrow image as the button's first child; a different layout
            // throws here.
            Button button = (Button)sender;
            SpriteImagePanel buttonPanel = (SpriteImagePanel)button.Children[0];
            // Resets the tint when the click completes, after the press handler showed the pressed
            // image.
            buttonPanel.ImageColor = Microsoft.Xna.Framework.Color.White;

            // Unlike the overview, always returns the stored intent, so this screen expects to be
            // opened with one.
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);

            // Consumes the click so it does not reach controls beneath.
            e.InputSystem.Handled = true;
        }

        public void BackArrowButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            SpriteImagePanel buttonPanel = (SpriteImagePanel)button.Children[0];
            // The pressed arrow image is looked up by special name through the asset cache each
            // time the button is pressed.
            buttonPanel.SpriteImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");
        }

        #region Transition Context Methods
        /// <summary>
        /// A null intent keeps whatever intent was stored before.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Stored on every arrival, so the back click always uses the latest screen manager.
            ScreenManager = screenManager;
            //set the owner
            if (intent != null)
                sourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }
        #endregion
    }
}
