// Replacement for the maker's Pritebex.Toolkit service registry (ServiceKit) and locator
// (ServiceLocator), written from how DirectConnect calls them.
namespace Pritebex.Toolkit
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Registers services: an instance, or a type created once, on first use.
  /// </summary>
  public static class ServiceKit
  {
    internal static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>();
    internal static readonly Dictionary<Type, object> Instances = new Dictionary<Type, object>();

    public static void Register<TService>(TService instance)
    {
      lock (Factories)
      {
        Factories.Remove(typeof(TService));
        Instances[typeof(TService)] = instance;
      }
    }

    public static void Register<TService, TImplementation>() where TImplementation : TService, new()
    {
      lock (Factories)
      {
        Instances.Remove(typeof(TService));
        Factories[typeof(TService)] = () => new TImplementation();
      }
    }
  }

  /// <summary>
  /// Finds the services registered with ServiceKit.
  /// </summary>
  public static class ServiceLocator
  {
    /// <summary>
    /// Returns null (default) when nothing is registered for T.
    /// </summary>
    public static T GetInstance<T>()
    {
      return GetInstance(default(T));
    }

    public static T GetInstance<T>(T defaultValue)
    {
      Func<object> factory;
      lock (ServiceKit.Factories)
      {
        object instance;
        if (ServiceKit.Instances.TryGetValue(typeof(T), out instance))
        {
          return (T)instance;
        }

        if (!ServiceKit.Factories.TryGetValue(typeof(T), out factory))
        {
          return defaultValue;
        }
      }

      // Created outside the lock: a constructor may itself look up other services.
      var created = factory();
      lock (ServiceKit.Factories)
      {
        object instance;
        if (ServiceKit.Instances.TryGetValue(typeof(T), out instance))
        {
          return (T)instance;
        }

        ServiceKit.Factories.Remove(typeof(T));
        ServiceKit.Instances[typeof(T)] = created;
      }

      return (T)created;
    }
  }
}
