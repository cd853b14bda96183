/*
 * Binds an unsigned 64-bit property to the editor and shows a display name for the scene that
 * value refers to. The constructor passes the value to a SceneTool from the editor tools system
 * and stores the scene's name, or "NONE" when the scene has no name.
 */
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    public class EditableUlongPropertyModel : EditablePropertyModel
    {
        Property<ulong> wrappedProperty;
        string friendlyAssetName;
        public ulong ulongPropertyOnModel
        {
            get
            {
                return wrappedProperty.Value;
            }
            set
            {
                wrappedProperty.Value = value;
                NotifyPropertyChange("ulongPropertyOnModel");
            }
        }

        public string FriendlyAssetName { get { return friendlyAssetName; } set { friendlyAssetName = value; NotifyPropertyChange("FriendlyAssetName"); } }

        public EditableUlongPropertyModel(Property<ulong> prop, ISystemProvider loadedGameEngine, string friendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            // FriendlyAssetName is worked out only here. Writes to ulongPropertyOnModel change the
            // property value but leave this name as it was.
            SceneTool scenetool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(wrappedProperty.Value);
            if (scenetool.SceneHasName())
            {
                FriendlyAssetName = scenetool.GetSceneName();
            }
            else
            {
                FriendlyAssetName = "NONE";
            }
            PropertyFriendlyName = friendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }
    }
}
