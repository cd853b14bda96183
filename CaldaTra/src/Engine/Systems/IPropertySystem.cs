/*
 * Contract for registering and looking up PropertyMetadata by name, with generic and Type-based
 * overloads, a reset of all metadata, and merging with another PropertySystem.
 */
using System;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;

namespace CaldaTra.Engine.Systems
{
    public interface IPropertySystem : ISystem, IMergeableSystem<PropertySystem>
    {
        void ResetAllPropertyMetadata();

        /// <summary>
        /// The generic form returns PropertyMetadata&lt;T&gt; with a typed default; the overload
        /// below takes a runtime Type and an object default for callers without T at compile time.
        /// </summary>
        PropertyMetadata<T> UpsertPropertyMetadata<T>(string name, string category, string description, bool isSerialized, string inheritancePropertyName, bool isTransient, T defaultValue);

        PropertyMetadata UpsertPropertyMetadata(Type propertyType, string name, string category, string description, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue);

        /// <summary>
        /// Unlike the Upsert methods, this takes an explicit propertyId.
        /// </summary>
        PropertyMetadata ConstructPropertyMetadata(Type propertyType, string name, string category, string description, long propertyId, bool isSerialized, string inheritancePropertyName, bool isTransient, object defaultValue);

        PropertyMetadata GetMetadataByName(string propertyName);
        PropertyMetadata<T> GetMetadataByName<T>(string propertyName);
    }
}
