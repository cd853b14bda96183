/*
 * Supplies the tag picker with one EntityTagVM per tag known to the loaded game, and returns the
 * chosen one to the screen that opened the picker. The screen manager and the opening intent must
 * arrive through TransitionedToWithIntent before any tag is clicked, because the click writes its
 * result into that intent and transitions back with it.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using PocketGameDeveloper.src.UI.Screens.Modules;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
	public class EntityTagPickerVM : BasePropertyChangeNotifier, ITransitionEventDataContext
	{
        #region Members

        private ScreenManager ScreenManager;
        private TransitionIntent sourceIntent;

        private ISystemProvider systemProvider;
        ISystemProvider LoadedGameEngine;
        private Dictionary<EntityTags, string> tagsToNames;

        private NotifyingList<EntityTagVM> tags;
        public NotifyingList<EntityTagVM> Tags
        {
            get { return tags; }
            set
            {
                tags = value;
                NotifyPropertyChange(nameof(Tags));
            }
        }

        #endregion

        #region init

        public EntityTagPickerVM(ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGameEngine;
            tagsToNames = new Dictionary<EntityTags, string>();
            Tags = new NotifyingList<EntityTagVM>();

            // The tag tool is fetched for the loaded game, not the editor, and released with
            // DisposeTool once every name has been read.
            var tagTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithStateForGame<EntityTagTool>();
            // This local tags hides the field of the same name; items are added through the Tags
            // property, which reaches the field.
            var tags = tagTool.GetAllTagsWithNames();
            foreach(var tag in tags)
			{
                string name = "no name";
                tagTool.TryGetTagName(tag, out name);
                // Each item gets this view model as parent so its click can call
                // RootButton_ButtonClicked below.
                var vm = new EntityTagVM(name, tag, this);
                Tags.Add(vm);
			}
			tagTool.DisposeTool();
        }

        #endregion

        #region ITransitionEventDataContext

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
            this.sourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
        }

		#endregion

		#region internal listening

		public void RootButton_ButtonClicked(EntityTagVM vm)
		{
            // The result is the whole EntityTagVM, not the bare tag, so the receiver must cast
            // ResultValue to EntityTagVM.
            sourceIntent.IntentResult = TransitionIntentResult.Success;
            sourceIntent.ResultValue = vm;
            ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
		}

		#endregion

		#region event handle

		public void tooltipclicked(object sender, ScreenLocationClickedArgs e)
        {
            var screen = new GenericPopupWindow("These tags represent types of objects. This lets you check for collisions" + Environment.NewLine + "with types of obejcts instead of individual ones which would be insane.", "charles", systemProvider);
            // The help popup is opened with no intent, so nothing comes back through
            // TransitionReturnedWithIntentResult, which stays empty.
            ScreenManager.TransitionToNewScreenForControl(screen, null, null, null);
        }

        #endregion
    }

}
