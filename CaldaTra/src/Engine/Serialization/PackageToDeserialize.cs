/*
 * Pairs a serialized byte blob with the type manifest system used to resolve types while
 * deserializing it; both are set once in the constructor.
 */
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Serialization
{
    public class PackageToDeserialize
    {
        public byte[] BlobToDeserialize { get; private set; }
        public ITypeManifestSystem TypeResolutions { get; private set; }

        public PackageToDeserialize(byte[] blobToDeserialize, ITypeManifestSystem typeResolutions)
        {
            BlobToDeserialize = blobToDeserialize;
            TypeResolutions = typeResolutions;
        }
    }
}
