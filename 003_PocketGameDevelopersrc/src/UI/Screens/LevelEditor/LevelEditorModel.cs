using PocketGameDeveloper.src;
using PocketGameDeveloper.src.LevelPlacementHelpers;
using PocketGameDeveloper.src.LevelPlacementHelpers.LevelPlacementFactories;
using PocketGameDeveloper.src.LevelPlacementHelpers.SidescrollerPlacement;
using PocketGameDeveloper.src.PlacementFactories;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools;
using PocketGameDeveloper.src.UI.Screens.MainMenu;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.GameWorldObjects;
using CaldaTra.Engine.GameWorldObjects.ObjectComponents;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.UIStyle;
using CaldaTra.Utility;
using CaldaTra.Utility.Mathematics;
using CaldaTra.VendorExtentions.FarseerPhysics.EntityComponanets;
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using PocketGameDeveloper.src.GameWorldObjectFactories;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.GameWorldObjects.ObjectComponents.StandardPlatformerPhysics;
using CaldaTra.Engine.Rendering;
using CaldaTra.Engine.Rendering.Cameras;
using CaldaTra.Extended.Cloud.Common.Structures.ScoreBoard;
using CaldaTra.Extended.ServerData.Common.Structures.ClientRequests;
using TinyIoC;
using static CaldaTra.Engine.GameWorldObjects.ObjectComponents.StandardPlatformerPhysics.StandardPlatformerPhysicsComponent;

using PocketGameDeveloper.src.LevelPlacementHelpers.IsometricPlacement;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Concrete model for the level editor; all behaviour comes from LevelEditorVM and only the
    /// constructor arguments are passed on.
    /// </summary>
    public class LevelEditorModel : LevelEditorVM
    {

        public LevelEditorModel(ScreenManager screenManager, ISystemProvider systemProvider) : base(screenManager, systemProvider)
        {
        }


    }
}
