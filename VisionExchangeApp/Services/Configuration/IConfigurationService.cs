/*
 * Typed key-value store; Subscribe registers a per-key callback and returns an IDisposable.
 */
using System;

namespace VisionExchangeApp.Services.Configuration
{
    public interface IConfigurationService
    {
        void Set<T>(string key, T value);
        T Get<T>(string key);
        void Remove(string key);

        IDisposable Subscribe<T>(string key, Action<T> action);
    }
}
