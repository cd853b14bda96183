/*
 * Key-value settings store with typed read and write overloads for decimal, bool, long, string,
 * int, float, DateTime, Guid and double. Every member takes an optional fileName that defaults to
 * null, so a call that leaves it out passes null.
 */
using System;

namespace CaldaTra.Engine.Systems
{
    public interface IUserSettingsSystem : ISystem
    {
        /// <summary>
        /// The overload is chosen by the static type of defaultValue: 5 picks int, 5L long, 5f
        /// float, 5.0 double and 5m decimal. The result comes back in that same type.
        /// </summary>
        decimal GetValueOrDefault(string key, decimal defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        long GetValueOrDefault(string key, long defaultValue, string fileName = null);
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        float GetValueOrDefault(string key, float defaultValue, string fileName = null);
        DateTime GetValueOrDefault(string key, DateTime defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        double GetValueOrDefault(string key, double defaultValue, string fileName = null);

        /// <summary>
        /// Writes use the same overload rules as reads, so the static type of value decides which
        /// form runs. Each write returns a bool.
        /// </summary>
        bool AddOrUpdateValue(string key, decimal value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, long value, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, float value, string fileName = null);
        bool AddOrUpdateValue(string key, DateTime value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
        bool AddOrUpdateValue(string key, double value, string fileName = null);

        /// <summary>
        /// Remove takes a single key, while Clear takes only the optional fileName.
        /// </summary>
        void Remove(string key, string fileName = null);
        void Clear(string fileName = null);
        bool Contains(string key, string fileName = null);
    }
}
