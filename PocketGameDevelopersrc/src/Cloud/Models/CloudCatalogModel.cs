/*
 * Catalog model with no members beyond those of its base class.
 */
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.Cloud.Models
{
    public class CloudCatalogModel : BasePropertyChangeNotifier
    {

        public CloudCatalogModel()
        {
        }
    }
}
