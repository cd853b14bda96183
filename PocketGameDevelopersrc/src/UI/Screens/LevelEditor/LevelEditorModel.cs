/*
 * LevelEditorModel is a LevelEditorVM that adds no members of its own. Its constructor passes the
 * screen manager and system provider straight to the base class.
 */
using PocketGameDeveloper.src;
using PocketGameDeveloper.src.LevelPlacementHelpers;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.LevelEditorTools;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Binding;


namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    public class LevelEditorModel : LevelEditorVM
    {

        public LevelEditorModel(ScreenManager screenManager, ISystemProvider systemProvider) : base(screenManager, systemProvider)
        {
        }


    }
}
