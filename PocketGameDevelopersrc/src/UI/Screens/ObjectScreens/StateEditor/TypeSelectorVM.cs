/*
 * Holds the data for one row of the type picker: its name, description, icon handle and the type
 * string it stands for, with Selected driving the row's style. The row's click handlers pass back
 * to the parent NewTypePickerVM, which keeps the current selection and completes the pick.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor
{
    public class TypeSelectorVM : BasePropertyChangeNotifier
    {
        public bool Selected { get { return selected; } set { selected = value; NotifyPropertyChange("Selected"); } }
        private bool selected;

        public string OwnedType { get { return ownedType; } set { ownedType = value; NotifyPropertyChange("OwnedType"); } }
        private string ownedType;

        public string TypeName { get { return typeName; } set { typeName = value; NotifyPropertyChange("TypeName"); } }
        private string typeName;
        public ObjectHandle<SpriteImage> AddImage { get { return addImage; } set { addImage = value; NotifyPropertyChange("AddImage"); } }
        private ObjectHandle<SpriteImage> addImage;
        public string TypeDescription { get; private set; }

        private NewTypePickerVM ParentVM;
        public TypeSelectorVM(string typeToAdd, string name, string description, string iconName, NewTypePickerVM parentVM, ISystemProvider systemProvider)
        {
            ParentVM = parentVM;
            TypeName = name;
            // The icon is loaded once from the asset cache by its special name and bound to the
            // row's image panel.
            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconName);
            TypeDescription = description;
            OwnedType = typeToAdd;
        }

        public void setSelected(object sender, ScreenLocationClickedArgs e)
        {
            // A click already consumed elsewhere, such as by the Go button whose AddClicked marks
            // it handled, returns here without selecting the row again.
            if (e.InputSystem.Handled)
                return;

            ParentVM.SetSelected(sender, this);
        }

        public void AddClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Marks the click handled before handing the pick to the parent, so the row's own
            // setSelected does not act on the same input.
            e.InputSystem.Handled = true;
            ParentVM.AddByType(sender, e);
        }

        public void AddPressed(object sender, ScreenLocationPressedArgs e)
        {
            e.InputSystem.Handled = true;
        }
    }
}
