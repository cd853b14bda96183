/*
 * Maps CLR types to int ids in both directions and records surrogate types paired with origin
 * types. It is also mergeable with a TypeManifest, so a manifest can be merged in, cleared, or
 * read back from the root. TryGetSurrogate looks the pair up from an object rather than a Type.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using System;

namespace CaldaTra.Engine.Systems
{
    public interface ITypeManifestSystem : ISystem, IMergeableSystem<TypeManifest>
    {
        int RegisterType(Type type);
        Type RetrieveTypeById(int id);
        int RetrieveIdByType(Type type);

        void ClearManifest();
        void MergeManifest(TypeManifest manifest);
        void RegisterSurrogate(Type originType, Type surrogateType);
        bool TryRegisterSurrogate(Type originType, Type surrogateType);

        Type[] AllRegisteredTypes();
        void AllRegisteredSurrogates(out Type[] origins, out Type[] surrogates);
        bool TryGetSurrogate(object sourceObject, bool tryInheritance, out ISerializableTransformTarget surrogate);

        TypeManifest RootManifest();
    }

}
