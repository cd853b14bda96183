using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// The level editor's quick bar: the objects at hand for painting, which one is selected, and
    /// the context menu beside the selected one (object overview, sprite editor).
    /// </summary>
    public class QuickAccessEntityVM : BasePropertyChangeNotifier
    {
        LevelEditorVM levelEditorVM;
        ISystemProvider systemProvider;
        UIControl lastPressedEntityButton;

        /// <summary>
        /// Set by the screen; the context menu's position is measured against it.
        /// </summary>
        public UIControl measurmentForContextMenu;

        NotifyingList<AvailableEntityVM> entities;
        public NotifyingList<AvailableEntityVM> Entities { get { return entities; } set { entities = value; NotifyPropertyChange(nameof(Entities)); } }

        bool entitySelected;
        public bool EntitySelected { get { return entitySelected; } set { entitySelected = value; NotifyPropertyChange(nameof(EntitySelected)); } }

        float contextMenuYPos;
        /// <summary>
        /// Places the menu level with the last tapped object; the same rule as the scene picker's
        /// context menu.
        /// </summary>
        public float ContextMenuYPos { get { return contextMenuYPos; } set { contextMenuYPos = value; NotifyPropertyChange(nameof(ContextMenuYPos)); } }

        public QuickAccessEntityVM(LevelEditorVM levelEditorVM, ISystemProvider systemProvider)
        {
            this.levelEditorVM = levelEditorVM;
            this.systemProvider = systemProvider;
            Entities = new NotifyingList<AvailableEntityVM>();
        }

        /// <summary>
        /// A new quick bar model with the same objects, for a rebuilt quick bar screen; the
        /// objects are new view models that report to the copy.
        /// </summary>
        public QuickAccessEntityVM copyVM()
        {
            QuickAccessEntityVM copy = new QuickAccessEntityVM(levelEditorVM, systemProvider);
            foreach (AvailableEntityVM entity in Entities)
            {
                AvailableEntityVM entityCopy = new AvailableEntityVM(entity.EntityPrefab, copy, levelEditorVM.LoadedGameEngine);
                entityCopy.Selected = entity.Selected;
                copy.Entities.Add(entityCopy);
            }
            return copy;
        }

        /// <summary>
        /// Marks the tapped object as the only selected one, makes it the level editor's brush
        /// object and shows the context menu next to its button.
        /// </summary>
        public void SelectEntity(AvailableEntityVM entity, UIControl entityButton)
        {
            foreach (AvailableEntityVM available in Entities)
            {
                available.Selected = available == entity;
            }
            levelEditorVM.setSelectedAvailableEntity(entity);

            lastPressedEntityButton = entityButton;
            // Kept inside the bar: for the top object the menu would start above it, off the screen.
            ContextMenuYPos = Math.Max(0, (float)(lastPressedEntityButton.ActualY / measurmentForContextMenu.ActualHeight) - lastPressedEntityButton.Height);
            EntitySelected = true;
        }

        public void goToOverview(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
                return;
            e.InputSystem.Handled = true;
            levelEditorVM.goToObjectOverviewForSelected();
        }

        /// <summary>
        /// Opens the sprite editor on the selected object, the way the object overview does.
        /// </summary>
        public void goToSpriteEditor(object sender, ScreenLocationClickedArgs e)
        {
            AvailableEntityVM selected = levelEditorVM.SelectedAvailableEntity;
            EntityTemplateModel templateModel = new EntityTemplateModel(selected.Entity.Ref, selected.Name, levelEditorVM.LoadedGameEngine, systemProvider);
            templateModel.GoToSpriteEditor(sender, e);
        }

        /// <summary>
        /// A press on the context menu is handled here, so the level behind it does not take it.
        /// </summary>
        public void handleInputPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
        }
    }
}
