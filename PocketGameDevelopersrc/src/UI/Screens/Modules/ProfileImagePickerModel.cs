/*
 * Supplies the picker's items: a notifying list of thirteen ProfileImageModel entries, each
 * pairing a sprite loaded from the asset cache with the special name it was loaded by.
 * ProfileImagePicker binds to ProfileTextures by name, and the name of whichever entry is clicked
 * is what ProfileViewModel later saves and reloads. Every sprite is loaded when the model is
 * built, so opening the picker loads all thirteen at once.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    public class ProfileImagePickerModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Bound by the string "ProfileTextures" in ProfileImagePicker, so the property name and
        /// that string must stay the same.
        /// </summary>
        public NotifyingList<ProfileImageModel> ProfileTextures { get; set; }

        public ProfileImagePickerModel(ISystemProvider systemProvider)
        {
            this.ProfileTextures = new NotifyingList<ProfileImageModel>();

            // Each constructor call loads its asset at once through IAssetCacheSystem, before
            // anything is shown.
            ProfileImageModel basic = new ProfileImageModel("puncher", systemProvider);

            ProfileImageModel flying = new ProfileImageModel("Icon_flyingMonster", systemProvider);

            ProfileImageModel fighting = new ProfileImageModel("Icon_fightingMonster", systemProvider);

            ProfileImageModel projectile = new ProfileImageModel("projectile", systemProvider);

            ProfileImageModel spawner = new ProfileImageModel("spawner", systemProvider);

            ProfileImageModel decorWire = new ProfileImageModel("decorWire", systemProvider);

            ProfileImageModel playerWire = new ProfileImageModel("playerWire", systemProvider);

            ProfileImageModel blockWire = new ProfileImageModel("blockWire", systemProvider);

            ProfileImageModel babbyShark = new ProfileImageModel("babby_shark", systemProvider);

            ProfileImageModel cow = new ProfileImageModel("cowProfile", systemProvider);

            ProfileImageModel fish = new ProfileImageModel("cryingfish", systemProvider);

            ProfileImageModel ghost = new ProfileImageModel("ghost", systemProvider);

            ProfileImageModel turtle = new ProfileImageModel("turtle", systemProvider);

            // The order of these Add calls is the order of the list the flow panel binds to.
            this.ProfileTextures.Add(basic);

            this.ProfileTextures.Add(flying);

            this.ProfileTextures.Add(fighting);

            this.ProfileTextures.Add(projectile);

            this.ProfileTextures.Add(spawner);

            this.ProfileTextures.Add(decorWire);

            this.ProfileTextures.Add(playerWire);

            this.ProfileTextures.Add(blockWire);

            this.ProfileTextures.Add(babbyShark);

            this.ProfileTextures.Add(cow);

            this.ProfileTextures.Add(fish);

            this.ProfileTextures.Add(ghost);

            this.ProfileTextures.Add(turtle);
        }
    }

    /// <summary>
    /// One picker entry; SpecialName is both the asset key used to load ProfileTexture and the
    /// value returned when the entry is chosen.
    /// </summary>
    public class ProfileImageModel : BasePropertyChangeNotifier
    {
        private ObjectHandle<SpriteImage> profileTexture;

        private string specialName;

        public ObjectHandle<SpriteImage> ProfileTexture
        {
            get { return this.profileTexture; }
            // The string passed to NotifyPropertyChange must match the property name for bindings
            // to see the change; SpecialName follows the same rule.
            set { this.profileTexture = value; this.NotifyPropertyChange("ProfileTexture"); }
        }

        public string SpecialName
        {
            get { return this.specialName; }
            set { this.specialName = value; this.NotifyPropertyChange("SpecialName"); }
        }

        public ProfileImageModel(string assetSpecialName, ISystemProvider systemProvider)
        {
            // Both setters raise change notifications during construction, before any binding is
            // attached.
            this.ProfileTexture = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(assetSpecialName);

            this.SpecialName = assetSpecialName;
        }

    }
}
