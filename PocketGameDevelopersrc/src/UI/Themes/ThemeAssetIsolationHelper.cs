/*
 * Walks the object graph reachable from a root asset and asks the asset cache to assign an id to
 * each serializable reference asset it reaches. An ObjectHandle gets no id of its own; the walk
 * follows it to the asset it points at. The walk descends through locally set BaseObject property
 * values, serializable atoms, dictionary keys and values, and other enumerables. A
 * reference-equality visited set stops cycles from recursing forever and keeps a shared object
 * from being processed twice.
 */
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Themes
{
    public static class ThemeAssetIsolationHelper
    {
        public static void AssignIdsRecursively(
            ISerializableReferenceAsset rootAsset,
            IAssetCacheSystem assetCacheSystem)
        {
            // A null root or cache throws ArgumentNullException. Nulls met deeper in the graph are
            // skipped instead.
            ArgumentNullException.ThrowIfNull(rootAsset);
            ArgumentNullException.ThrowIfNull(assetCacheSystem);

            // Reference equality is used so that two distinct objects whose Equals treats them as
            // equal are still both visited.
            HashSet<object> visitedObjects =
                new HashSet<object>(ReferenceEqualityComparer.Instance);

            AssignIdsRecursivelyInternal(
                rootAsset,
                assetCacheSystem,
                visitedObjects);
        }

        private static void AssignIdsRecursivelyInternal(
            object? value,
            IAssetCacheSystem assetCacheSystem,
            HashSet<object> visitedObjects)
        {
            if (value == null)
            {
                return;
            }

            // The object is marked visited before any type check, so a cycle that leads back to it
            // returns here at once.
            if (!visitedObjects.Add(value))
            {
                return;
            }

            // Strings return before the IEnumerable branch, which would otherwise walk them
            // character by character.
            if (value is string)
            {
                return;
            }

            if (value.GetType().IsValueType)
            {
                return;
            }

            // Important:
            // ObjectHandle IS an ISerializableReferenceAsset.
            // It should not be assigned its own id.
            // The handle simply points to the referenced asset.
            if (value is ObjectHandle handle)
            {
                if (handle.BaseRef != null)
                {
                    AssignIdsRecursivelyInternal(
                        handle.BaseRef,
                        assetCacheSystem,
                        visitedObjects);
                }

                return;
            }

            // Ids are assigned before descending into children, so a parent always receives its id
            // before the objects it contains.
            if (value is ISerializableReferenceAsset reference)
            {
                assetCacheSystem.AssignIdToAsset(reference);
            }

            if (value is BaseObject baseObject)
            {
                foreach (Property property in baseObject.AllProperties)
                {
                    // Only locally set property values are followed. Values that come from any
                    // other source are not walked from this object.
                    if (property.ValueSourceType == Property.ValueSource.Local)
                    {
                        AssignIdsRecursivelyInternal(
                            property.BaseValue,
                            assetCacheSystem,
                            visitedObjects);
                    }
                }

                // A BaseObject is never also treated as an atom, dictionary or enumerable, because
                // of this return.
                return;
            }

            if (value is ISerializableAtom serializableAtom)
            {
                List<object?> atoms = new List<object?>();
                serializableAtom.RetrieveSerializableAtoms(atoms);

                foreach (object? atom in atoms)
                {
                    AssignIdsRecursivelyInternal(
                        atom,
                        assetCacheSystem,
                        visitedObjects);
                }

                return;
            }

            // This branch must stay ahead of the IEnumerable one. Plain enumeration of a
            // dictionary yields value-type entries, which the value-type check would skip, so keys
            // and values would never be reached.
            if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    AssignIdsRecursivelyInternal(
                        entry.Key,
                        assetCacheSystem,
                        visitedObjects);

                    AssignIdsRecursivelyInternal(
                        entry.Value,
                        assetCacheSystem,
                        visitedObjects);
                }

                return;
            }

            if (value is IEnumerable enumerable)
            {
                foreach (object? item in enumerable)
                {
                    AssignIdsRecursivelyInternal(
                        item,
                        assetCacheSystem,
                        visitedObjects);
                }
            }
        }
    }
}
