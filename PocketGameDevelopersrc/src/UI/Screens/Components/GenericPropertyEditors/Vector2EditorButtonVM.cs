/*
 * Describes one arrow button of the direction picker: its image, its position in the picker and
 * whether it is selected, each raising a change notice for bound views. The constructor places the
 * button and loads its icon from the asset cache according to its direction key. Its click handler
 * hands the button to the parent view model, which owns the selection.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Structures;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;


namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors
{
    /// <summary>
    /// Represents the button VM. Up, Down, Left, or Right. Has x, y, and one of 
    /// four images. On click, sets itself to selected in the parent vm.
    /// </summary>
    public class Vector2EditorButtonVM : BasePropertyChangeNotifier
    {
        private ObjectHandle<SpriteImage> image;
        public ObjectHandle<SpriteImage> Image
        {
            get { return image; }
            set 
            { 
                image = value;
                NotifyPropertyChange("Image");
            }
        }

        private float x;
        public float X
        {
            get { return x; }
            set 
            { 
                x = value;
                NotifyPropertyChange("X");
            }
        }
        private float y;
        public float Y
        {
            get { return y; }
            set 
            { 
                y = value;
                NotifyPropertyChange("Y");
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                NotifyPropertyChange("IsSelected");
            }
        }

        private GenericVector2EditorVM ParentVM;

        public string DirectionKey { get; private set; }

        public Vector2EditorButtonVM(GenericVector2EditorVM parentVM, string directionKey, ISystemProvider systemProvider)
        {
            // The asset cache is needed only here to load the icon, so the constructor does not
            // keep it.
            IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ParentVM = parentVM;
            DirectionKey = directionKey;



            // These fractions lay the four buttons out in a plus shape: Left at (0, 0.375), Right
            // at (0.75, 0.375), Up at (0.375, 0) and Down at (0.375, 0.75). A coordinate not set
            // here stays 0. A key that matches none of the four constants leaves X and Y at 0 and
            // Image null.
            if (DirectionKey == GenericVector2EditorVM.Left)
            {
                this.Y = 0.375f;
                this.Image = assetCache.LoadAssetBySpecialName<SpriteImage>("mirror_left");
            }
            if (DirectionKey == GenericVector2EditorVM.Right)
            {
                this.X = 0.75f;
                this.Y = 0.375f;
                this.Image = assetCache.LoadAssetBySpecialName<SpriteImage>("mirror_right");
            }
            if (DirectionKey == GenericVector2EditorVM.Up)
            {
                this.X = 0.375f;
                this.Image = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_tri_up");
            }
            if (DirectionKey == GenericVector2EditorVM.Down)
            {
                this.X = 0.375f;
                this.Y = 0.75f;
                this.Image = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_tri");
            }
        }

        /// <summary>
        /// The signature matches a click event, so the handler can be bound directly. It does not
        /// set IsSelected itself; setSelected clears the previous button and writes the new
        /// direction.
        /// </summary>
        public void SetDirectionSelected(object sender, ScreenLocationClickedArgs e)
        {
            ParentVM.setSelected(this);
        }


    }
}
