/*
 * Keeps user settings in memory only, in one dictionary of boxed values that belongs to the
 * instance. Every fileName parameter is accepted but ignored, so all calls share the same store,
 * and Initialize and PostInitialize do nothing. Each typed AddOrUpdateValue overload boxes its
 * value under the key, and the matching GetValueOrDefault overload unboxes it. A value must
 * therefore be read back with the same type it was stored as. Nothing is saved, so the settings
 * are lost when the instance goes away.
 */
using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.Systems;

public class UserSettingsDictionarySystem : IUserSettingsSystem
{
    /// <summary>
    /// Values are boxed as object, so the type chosen when a value is stored fixes the only type it
    /// can be read back as.
    /// </summary>
    private Dictionary<string, object> backingDictionary;

    public UserSettingsDictionarySystem()
    {
        backingDictionary = new Dictionary<string, object>();
    }

    public void Initialize(ISystemProvider provider) { }

    public void PostInitialize(ISystemProvider provider) { }

    public bool AddOrUpdateValue(string key, decimal value, string fileName = null)
    {
        // The indexer adds a new key or silently overwrites an existing one, whatever type was
        // stored before. A null key makes Dictionary throw ArgumentNullException. Every overload
        // returns true.
        backingDictionary[key] = value;
        return true;
    }

    public bool AddOrUpdateValue(string key, bool value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    public bool AddOrUpdateValue(string key, Int64 value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    /// <summary>
    /// A null string is stored as an entry, so a later read returns null rather than the caller's
    /// default.
    /// </summary>
    public bool AddOrUpdateValue(string key, string value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    /// <summary>
    /// An integer literal such as AddOrUpdateValue("k", 5) picks this Int32 overload, not the Int64
    /// one.
    /// </summary>
    public bool AddOrUpdateValue(string key, Int32 value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    public bool AddOrUpdateValue(string key, float value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    public bool AddOrUpdateValue(string key, DateTime value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    public bool AddOrUpdateValue(string key, Guid value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    public bool AddOrUpdateValue(string key, double value, string fileName = null)
    {
        backingDictionary[key] = value;
        return true;
    }

    /// <summary>
    /// Clears every key regardless of fileName.
    /// </summary>
    public void Clear(string fileName = null)
    {
        backingDictionary.Clear();
    }

    public bool Contains(string key, string fileName = null)
    {
        return backingDictionary.ContainsKey(key);
    }

    public decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            // Unboxing needs the exact stored type. A value stored as a float makes this decimal
            // cast throw InvalidCastException instead of returning the default.
            return (decimal)backingDictionary[key];
        }
        return defaultValue;
    }

    public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            return (bool)backingDictionary[key];
        }
        return defaultValue;
    }

    public long GetValueOrDefault(string key, long defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            // For example, storing 5 with the Int32 overload and then calling
            // GetValueOrDefault("k", 0L) lands here, and unboxing the boxed int as Int64 throws.
            return (Int64)backingDictionary[key];
        }
        return defaultValue;
    }

    public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            // A string read uses a reference cast, so a non-string value stored under this key
            // throws.
            return (string)backingDictionary[key];
        }
        return defaultValue;
    }

    public int GetValueOrDefault(string key, int defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            return (Int32)backingDictionary[key];
        }
        return defaultValue;
    }

    public float GetValueOrDefault(string key, float defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            return (float)backingDictionary[key];
        }
        return defaultValue;
    }

    public DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            return (DateTime)backingDictionary[key];
        }
        return defaultValue;
    }

    public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            return (Guid)backingDictionary[key];
        }
        return defaultValue;
    }

    public double GetValueOrDefault(string key, double defaultValue, string fileName = null)
    {
        if (backingDictionary.ContainsKey(key))
        {
            return (double)backingDictionary[key];
        }
        return defaultValue;
    }

    /// <summary>
    /// Removing a key that is not present does nothing and raises no error.
    /// </summary>
    public void Remove(string key, string fileName = null)
    {
        backingDictionary.Remove(key);
    }
}
