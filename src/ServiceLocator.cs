/*
 * Holds one instance per service, keyed by the exact type argument it was registered under, behind
 * a static Current that Initialize replaces. Lookups must use the same type as Register:
 * registering under an interface and asking for the concrete class misses. Get logs and returns
 * default before Initialize. IsExist has no such guard, so calling it then throws a
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ServiceLocator
{
    // Singleton instance
    public static ServiceLocator Current { get; private set; }

    // Dictionary to store services
    private readonly Dictionary<System.Type, object> services = new Dictionary<Type, object>();

    // Private constructor to enforce singleton pattern
    private ServiceLocator() { }

    // Initialize the singleton instance
    public static void Initialize()
    {
        // Each call replaces Current with an empty locator, dropping every service registered
        // earlier.
        Current = new ServiceLocator();
    }

    // Shortcut
    public static T Get<T>() where T : IGameService
    {
        if (Current == null)
        {
            Debug.LogError($"[ServiceLocator] Tried to access service {typeof(T).Name} before ServiceLocator was initialized. Did you call ServiceLocator.Initialize()?");
            return default;
        }
        return Current.GetService<T>();
    }

    // Get a registered service
    public T GetService<T>() where T : IGameService
    {
        var type = typeof(T);
        if (services.TryGetValue(type, out var service))
        {
            // The cast holds because Register stores each value under typeof(T).
            return (T)service;
        }

        Debug.LogError(
            $"[ServiceLocator] Missing service: {type.Name} | " +
            $"Hint: Register it before Get<{type.Name}>() | " +
            $"Registered: {(services.Count > 0 ? string.Join(", ", services.Keys) : "None")}"
        );

        // For interface types default is null, so callers receive null after the log.
        return default;
    }

    public static bool IsExist<T>(out T result) where T : IGameService
    {
        return Current.IsServiceExist(out result);
    }

    // Register a service
    public void Register<T>(T service) where T : IGameService
    {
        // The indexer overwrites, so registering the same type twice keeps the latest instance
        // without error.
        services[typeof(T)] = service;
    }

    public bool IsServiceExist<T>(out T result) where T : IGameService
    {
        var type = typeof(T);
        if (services.TryGetValue(type, out var obj))
        {
            result = (T)obj;
            return true;
        }

        result = default;
        return false;
    }

    // Unregister a service (optional)
    public void Unregister<T>() where T : IGameService
    {
        // Removing a type that was never registered does nothing.
        services.Remove(typeof(T));
    }
}
