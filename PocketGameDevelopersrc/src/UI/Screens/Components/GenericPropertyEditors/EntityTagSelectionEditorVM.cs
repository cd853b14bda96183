/*
 * Edits one entity tag property by showing the current tag's name and opening a tag picker screen
 * to choose a new one. The constructor reads the starting tag through the accessor and looks up
 * its display name with an editor tool taken from the entity's own origin system provider; it
 * disposes the tool right afterwards. A click builds the picker screen and its data context, then
 * asks the sender's screen manager to transition with intent code 25. When that screen returns,
 * TransitionReturnedWithIntentResult copies the chosen tag's name and value back, and setting
 * TagValue writes straight through the accessor to the edited property.
 */
using CaldaTra.UI;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Entities;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors;
using CaldaTra.Structures;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    public class EntityTagSelectionEditorVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private ISystemProvider systemProvider;
        private IAssetCacheSystem assetCache;
        private ScreenManager ScreenManager;

        private EntityTags tagValue;
        private string tagname;

        private ConstantEvaluatorAccessor<EntityTags> TagAccessor;

        private IAssetCacheSystem loadedAssetCache;
        /// <summary>
        /// This provider and its asset cache come from the entity's OriginSystemProvider, kept
        /// apart from the editor's own systemProvider used for building UI.
        /// </summary>
        private ISystemProvider LoadedGameEngine;
        private EntityBase Entity;

        public EntityTags TagValue
        {
            get { return tagValue; }
            set
            {
                tagValue = value;
                // The accessor is written on every assignment, so the edited property changes at
                // once rather than at a later commit step.
                TagAccessor.SetValue(value);
                NotifyPropertyChange("TagValue");
            }
        }
        public string TagName
        {
            get 
            {
                // Only the displayed text is cut down through StringFunctions.Truncate with a
                // limit of 10; the full name stays stored in tagname.
                return StringFunctions.Truncate(tagname, 10);
            }
            set 
            {
                tagname = value;
                NotifyPropertyChange("TagName");
            }
        }

        public EntityTagSelectionEditorVM(ConstantEvaluatorAccessor<EntityTags> tagAccessor, EntityBase entity, ISystemProvider systemProvider)
        {
            this.Entity = entity;
            TagAccessor = tagAccessor;

            this.systemProvider = systemProvider;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            LoadedGameEngine = entity.OriginSystemProvider;
            loadedAssetCache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            EntityTags intialVal = TagAccessor.GetValue();
            // The tag tool is fetched from the entity's game provider, not the editor's, so names
            // are resolved against the tags of the game the entity belongs to.
            EntityTagTool tagTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<EntityTagTool>();
            string name = intialVal.ToString();
            tagTool.TryGetTagName(intialVal, out name);
            TagName = name;
            tagTool.DisposeTool();
        }

        public void SelectEntity_Pressed(object sender, ScreenLocationPressedArgs e)
        {
            // Marking the press handled keeps it from reaching controls underneath; the real work
            // happens on click.
            e.InputSystem.Handled = true;
        }
        //Stop propogration of event, set up selector screen, get out
        public void SelectEntity_Clicked(object sender, ScreenLocationClickedArgs e)
        {
            e.InputSystem.Handled = true;

            // The picker gets both providers: the game's to list its tags and the editor's to
            // build its UI.
            EntityTagPickerVM tagVM = new EntityTagPickerVM(LoadedGameEngine, systemProvider);
            EntityTagPicker tagscreen = new EntityTagPicker(systemProvider);
            tagscreen.DataContext = tagVM;

            // The code 25 must match the check in TransitionReturnedWithIntentResult, or the
            // returned selection is ignored.
            TransitionIntent intentEvent = new TransitionIntent(25, ((UIControl)sender).DataContext);
            ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(tagscreen, null, null, intentEvent);
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // A null intent, a result other than Success or a different code leaves the current
            // tag untouched.
            if (intent != null && intent.IntentResult == TransitionIntentResult.Success && intent.IntCode == 25)
            {
                EntityTagVM selectedTag = (EntityTagVM)intent.ResultValue;
                this.TagName = selectedTag.Name;
                // Assigning TagValue goes through its setter, which also pushes the new tag into
                // the accessor.
                this.TagValue = selectedTag.Tag;
            }
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
        }
    }
}
