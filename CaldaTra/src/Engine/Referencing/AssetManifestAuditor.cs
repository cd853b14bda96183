/*
 * Declares an empty class whose only member is a parameterless constructor that does nothing.
 */
namespace CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;

public class AssetManifestAuditor
{
    public AssetManifestAuditor()
    {
        
    }
}
