using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Data context of UIMagicPropertyPicker: the in-game overlay model's properties a UI editor
    /// control can be connected to. The opening intent says which: 66 (text) lists string, int and
    /// float properties, 59 (visible) bool properties, 58 (image) sprite animation properties.
    /// </summary>
    public class UIMagicPropertyViewModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        LevelEditorVM levelEditorModel;
        ISystemProvider systemProvider;

        private NotifyingList<EditablePropertyModel> properties;
        public NotifyingList<EditablePropertyModel> Properties
        {
            get { return properties; }
            private set { properties = value; NotifyPropertyChange("Properties"); }
        }

        public UIMagicPropertyViewModel(LevelEditorVM levelEditorModel, ISystemProvider systemProvider)
        {
            this.levelEditorModel = levelEditorModel;
            this.systemProvider = systemProvider;
            Properties = new NotifyingList<EditablePropertyModel>();
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // The list is rebuilt on every transition, from the game engine loaded at that moment.
            ISystemProvider loadedGameEngine = levelEditorModel.LoadedGameEngine;
            GenericUIButtonOverlayModel overlayModel = GenericPlayerFunctions.SetUIModel(loadedGameEngine.GetSystem<IEngineSystem>().Engine, loadedGameEngine);
            // The results go into a new list that is assigned once. Properties therefore changes
            // in one notification, and entries from an earlier intent are dropped.
            NotifyingList<EditablePropertyModel> found = new NotifyingList<EditablePropertyModel>();
            // With no overlay model the picker gets an empty list.
            if (overlayModel != null)
            {
                foreach (Property property in overlayModel.AllProperties)
                {
                    // "GenericUIProperty_PlayerMoney" is listed as "PlayerMoney".
                    string name = property.BaseMetadata.Name;
                    // With no underscore, LastIndexOf gives -1, so the whole name is kept. A name
                    // ending in '_' gives an empty friendly name.
                    string friendlyName = name.Substring(name.LastIndexOf('_') + 1);

                    // An intent code other than 66, 59 or 58, or a property of any other type,
                    // adds nothing to the list.
                    if (intent.IntCode == 66 && property is Property<string>)
                        found.Add(new EditableStringPropertyModel((Property<string>)property, loadedGameEngine, friendlyName, name, systemProvider));
                    else if (intent.IntCode == 66 && property is Property<int>)
                        found.Add(new EditableIntPropertyModel((Property<int>)property, loadedGameEngine, friendlyName, name, systemProvider));
                    else if (intent.IntCode == 66 && property is Property<float>)
                        found.Add(new EditableFloatPropertyModel((Property<float>)property, loadedGameEngine, friendlyName, name, systemProvider));
                    else if (intent.IntCode == 59 && property is Property<bool>)
                        found.Add(new EditableBoolPropertyModel((Property<bool>)property, loadedGameEngine, friendlyName, name, systemProvider));
                    else if (intent.IntCode == 58 && property is Property<ObjectHandle<SpriteAnimation>>)
                        found.Add(new EditableSpriteAnimationPropertyModel((Property<ObjectHandle<SpriteAnimation>>)property, loadedGameEngine, friendlyName, name, systemProvider));
                }
            }
            Properties = found;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // The picker opens nothing that reports back to its model.
        }
    }
}
