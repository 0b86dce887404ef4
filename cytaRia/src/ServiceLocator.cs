using System;
using System.Collections.Generic;

namespace cytaRia
{
    /// <summary>
    /// Holds one service instance per type for the whole process.
    /// </summary>
    public static class ServiceLocator
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void SetService<T>(T service) where T : class
        {
            lock (services)
                services[typeof(T)] = service;
        }

        public static T GetRequiredService<T>() where T : class
        {
            lock (services)
            {
                object service;
                if (services.TryGetValue(typeof(T), out service))
                    return (T)service;
            }
            throw new InvalidOperationException("Service " + typeof(T).FullName + " is not registered.");
        }
    }
}
