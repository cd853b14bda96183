/*
 * Carries the system provider and type manifest used during serialization, caches reflection
 * results for generic types, and holds a table of current schema versions for some component
 * types. GetTypeVersionMapping reads that table, and ConvertMismatchedType upgrades data saved
 * under an older version by calling static converter methods on the component types, passing this
 * context to them.
 */
using ProtoBuf;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Serialization
{
    public class StraySerializationContext
    {
        public ISystemProvider SystemProvider { get; set; }

        public ITypeManifestSystem TypeResolverToUse { get; set; }

        //Maps a type to its current version
        public Dictionary<Type, uint> CurrentTypeVersionMapping { get; set; }

        /// <summary>
        /// Keyed by source type and by list element type, so each reflection result is computed
        /// once per type for the life of this context.
        /// </summary>
        private readonly Dictionary<Type, Type[]> runtimeGenericTypeCache;
        private readonly Dictionary<Type, Type> runtimeGenericListTypeCache;

        public StraySerializationContext(ISystemProvider systemProvider, ITypeManifestSystem typeResolverToUse)
        {
            SystemProvider = systemProvider;
            TypeResolverToUse = typeResolverToUse;
            CurrentTypeVersionMapping = [];
            runtimeGenericTypeCache = [];
            runtimeGenericListTypeCache = [];
            InitializeTypeVersionMapping();
        }

        /// <summary>
        /// A non-generic type yields an empty array, which is cached as well.
        /// </summary>
        public Type[] GetGenericTypesFromCache(Type sourceType)
        {
            if (!runtimeGenericTypeCache.TryGetValue(sourceType, out Type[]? types))
            {
                types = sourceType.GenericTypeArguments;
                runtimeGenericTypeCache.Add(sourceType, types);
            }
            return types;
        }

        /// <summary>
        /// Builds the closed List type for the given element type, e.g. int gives List&lt;int&gt;,
        /// once per element type.
        /// </summary>
        public Type GetGenericListTypeFromCache(Type listContentsType)
        {
            Type typeToUse = typeof(List<>);

            if (!runtimeGenericListTypeCache.TryGetValue(listContentsType, out Type? typeMade))
            {
                typeMade = typeToUse.MakeGenericType(listContentsType);
                runtimeGenericListTypeCache.Add(listContentsType, typeMade);
            }

            return typeMade;
        }

        /// <summary>
        /// Types absent from this table are reported as version 0 by GetTypeVersionMapping.
        /// </summary>
        void InitializeTypeVersionMapping()
        {
            CurrentTypeVersionMapping[typeof(CRectangleCollider)] = 1;
            CurrentTypeVersionMapping[typeof(CTileMapCompositeCollider)] = 1;
            CurrentTypeVersionMapping[typeof(CSpriteAnimator)] = 2;
            CurrentTypeVersionMapping[typeof(CRigidBody)] = 1;
        }

        /// <summary>
        /// Returns 0 for any type not in the table, the same value the converters below treat as
        /// the oldest version.
        /// </summary>
        public uint GetTypeVersionMapping(Type typeToCheck)
        {
            uint returnVal = 0;
            if (CurrentTypeVersionMapping.TryGetValue(typeToCheck, out returnVal))
            {
                return returnVal;
            }

            return 0;
        }

        /// <summary>
        /// This method automatically converts a version x of the type base to version y
        /// This will return the converted object as a whole new one, it doesn't modify it
        /// </summary>
        public object? ConvertMismatchedType(object toConvert, uint savedVersion, uint currentVersion, Type objectType)
        {
            // For this type, as for the two colliders below, only saved version 0 is converted, in
            // one step to version 1; any other saved version falls through unchanged.
            if (objectType.Equals(typeof(CRectangleCollider)))
            {
                if (savedVersion == 0)
                {
                    return CRectangleCollider.CRectangleColliderConvert_V0_V1(toConvert, this);
                }
            }

            if (objectType.Equals(typeof(CTileMapCompositeCollider)))
            {
                if (savedVersion == 0)
                {
                    return CTileMapCompositeCollider.CTileMapCompositeColliderConvert_V0_V1(toConvert, this);
                }
            }

            // Upgrades step by step: saved version 0 runs V0_V1 and then jumps to V1_V2, saved
            // version 1 runs only V1_V2, and any other version is left as it is.
            if (objectType.Equals(typeof(CSpriteAnimator)))
            {
                switch (savedVersion)
                {
                    case 0:
                        toConvert = CSpriteAnimator.CSpriteAnimatorConvert_V0_V1(toConvert, this);
                        goto case 1;
                    case 1:
                        toConvert = CSpriteAnimator.CSpriteAnimatorConvert_V1_V2(toConvert, this);
                        break;
                }
            }

            if (objectType.Equals(typeof(CRigidBody)))
            {
                if (savedVersion == 0)
                {
                    return CRigidBody.CRigidBodyConvert_V0_V1(toConvert, this);
                }
            }

            // Reached for types with no converter, for versions with no matching step, and for
            // every CSpriteAnimator case, whose converted value is returned here.
            return toConvert;
        }
    }
}
