/*
 * Store model with no members, internal to its assembly.
 */
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.Cloud.Models
{
    class CloudStoreModel
    {
        public CloudStoreModel()
        {
        }
    }
}
