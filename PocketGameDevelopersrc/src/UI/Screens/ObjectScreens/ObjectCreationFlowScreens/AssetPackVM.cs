/*
 * Wraps one starter asset package as a selectable tile on the object creation screen, exposing its
 * name, description and icon as change-notifying properties. The main constructor reads those
 * three values from the package's identifier dictionary, asks the asset cache for a fresh icon
 * handle and keeps the package handle. A second constructor builds a placeholder entry, flagged by
 * IsDummyForAdd, that has no package. A click on the tile forwards to the owning group, which
 * makes this tile the current selection.
 */
using CaldaTra;
using CaldaTra.Structures;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.UI;
using CaldaTra.Engine.Systems;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.ObjectCreationFlowScreens
{
    public class AssetPackVM: BasePropertyChangeNotifier
    {
        private bool isSelected;
        /// <summary>
        /// The setter raises a change notification on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.isSelected = value;
                this.NotifyPropertyChange("IsSelected");
            }
        }

        private string title;
        public string Title
        {
            get
            {
                // Only the getter shortens the text to 14 characters; the full title stays stored.
                // Anything that copies Title, such as the screen model's side panel, receives the
                // shortened form.
                return StringFunctions.Truncate(this.title, 14);
            }
            set
            {
                this.title = value;
                this.NotifyPropertyChange("Title");
            }
        }

        private string description;
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
                this.NotifyPropertyChange("Description");
            }
        }

        private ObjectHandle<SpriteImage> icon;
        public ObjectHandle<SpriteImage> Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
                this.NotifyPropertyChange("Icon");
            }
        }

        /// <summary>
        /// Holds the package this tile stands for; it stays null on placeholder entries.
        /// </summary>
        public ObjectHandle<AssetPackageItem> package { get; private set; }

        public bool IsDummyForAdd { get; private set; }

        /// <summary>
        /// Placeholder constructor: every field except IsDummyForAdd keeps its default, including
        /// the package and the parent group.
        /// </summary>
        public AssetPackVM(bool isDummpyForAdd)
        {
            this.IsDummyForAdd = isDummpyForAdd;
        }

        /// <summary>
        /// Set only by the package constructor; it receives the click so the group can update the
        /// selection.
        /// </summary>
        private ObjectCreationGroupVM ParentVM;

        public AssetPackVM(ObjectHandle<AssetPackageItem> item, ObjectCreationGroupVM parentVM, ISystemProvider systemProvider)
        {
            this.ParentVM = parentVM;

            // The identifier values are cast directly, so each key must be present and hold the
            // expected type. The screen model builds these objects inside a per-package try block.
            this.Title = (string)item.Ref.Identifiers["AssetPackName"];
            this.Description = (string)item.Ref.Identifiers["AssetPackDesc"];
            // Requests a new handle instance from the asset cache instead of keeping the handle
            // stored in the identifiers.
            this.Icon = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteImage>((ObjectHandle<SpriteImage>)item.Ref.Identifiers["AssetPackIcon"]);

            this.package = item;
        }

        public void ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            ParentVM.setCurrentSelected(this);
        }
    }
}
