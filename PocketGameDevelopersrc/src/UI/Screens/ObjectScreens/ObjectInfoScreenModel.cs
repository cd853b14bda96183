/*
 * Holds the one AssetPackageItem given to the constructor; selectedObject cannot be reassigned
 * from outside the class.
 */
using CaldaTra.Engine.ContentTypes;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    public class ObjectInfoScreenModel
    {
        public AssetPackageItem selectedObject { get; private set; }

        public ObjectInfoScreenModel(AssetPackageItem selectedObject)
        {
            this.selectedObject = selectedObject;
        }
    }
}
