/*
 * Carries the output of deserializing a package: the loaded assets, the object handles and
 * safe-load references whose IDs still need rectifying, and those handles grouped by an origin ID.
 * The constructor keeps the passed collections themselves rather than copies, and the setters are
 * private.
 */
using System.Collections.Generic;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
    public class DeserializedPackage
    {
        public List<ISerializableReferenceAsset> LoadedObjects { get; private set; }
        public List<ObjectHandle> HandlesToRectify { get; private set; }
        public Dictionary<ulong, List<ObjectHandle>> HandlesToRectifyByOriginId { get; private set; }
        public List<SafeLoadAssetReference> SafeHandlesToRectify { get; private set; }

        public DeserializedPackage(List<ISerializableReferenceAsset> loadedObjects, List<ObjectHandle> handlesToRectify, Dictionary<ulong, List<ObjectHandle>> handlesToRectifyByOriginId, List<SafeLoadAssetReference> safeHandlesToRectify)
        {
            LoadedObjects = loadedObjects;
            HandlesToRectify = handlesToRectify;
            HandlesToRectifyByOriginId = handlesToRectifyByOriginId;
            SafeHandlesToRectify = safeHandlesToRectify;
        }
    }
}
