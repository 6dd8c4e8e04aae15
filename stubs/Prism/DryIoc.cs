// Stand-in for the DryIoc container (not served): registration of services with transient or
// singleton reuse, optionally under a key, and resolution through constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DryIoc
{
    /// <summary>How long a resolved instance lives.</summary>
    public interface IReuse { }

    public static class Reuse
    {
        /// <summary>One instance for the life of the container.</summary>
        public static readonly IReuse Singleton = new SingletonReuse();

        private class SingletonReuse : IReuse { }
    }

    public interface IContainer
    {
        /// <summary>Registers an implementation of a service; transient unless a reuse is given.</summary>
        void Register<TService, TImplementation>(IReuse reuse = null, object serviceKey = null)
            where TImplementation : TService;

        /// <summary>Registers a class as its own service.</summary>
        void Register<TService>(IReuse reuse = null, object serviceKey = null);

        T Resolve<T>();

        object Resolve(Type serviceType, object serviceKey = null);
    }

    /// <summary>
    /// Creates each service through the constructor with the most parameters that the container can
    /// all resolve. A concrete class that is not registered is created the same way, transient.
    /// </summary>
    public class Container : IContainer
    {
        private readonly Dictionary<(Type, object), Registration> _registrations =
            new Dictionary<(Type, object), Registration>();

        public void Register<TService, TImplementation>(IReuse reuse = null, object serviceKey = null)
            where TImplementation : TService
        {
            Add(typeof(TService), serviceKey, new Registration(typeof(TImplementation), reuse == Reuse.Singleton));
        }

        public void Register<TService>(IReuse reuse = null, object serviceKey = null)
        {
            Register<TService, TService>(reuse, serviceKey);
        }

        /// <summary>Registers an instance that already exists as a singleton.</summary>
        internal void RegisterInstance(Type serviceType, object instance)
        {
            Add(serviceType, null, new Registration(instance.GetType(), true) { Instance = instance });
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type serviceType, object serviceKey = null)
        {
            var registration = Find(serviceType, serviceKey);
            if (registration == null)
            {
                if (serviceKey != null || !IsCreatable(serviceType))
                {
                    throw new InvalidOperationException(
                        $"Unable to resolve {serviceType}{(serviceKey == null ? "" : $" with key '{serviceKey}'")}: not registered.");
                }

                return Create(serviceType);
            }

            if (!registration.Singleton)
            {
                return Create(registration.ImplementationType);
            }

            lock (registration)
            {
                return registration.Instance ?? (registration.Instance = Create(registration.ImplementationType));
            }
        }

        private void Add(Type serviceType, object serviceKey, Registration registration)
        {
            lock (_registrations)
            {
                _registrations[(serviceType, serviceKey)] = registration;
            }
        }

        private Registration Find(Type serviceType, object serviceKey)
        {
            lock (_registrations)
            {
                return _registrations.TryGetValue((serviceType, serviceKey), out var registration) ? registration : null;
            }
        }

        private object Create(Type type)
        {
            var constructor = FindConstructor(type, new HashSet<Type>());
            if (constructor == null)
            {
                throw new InvalidOperationException(
                    $"Unable to resolve {type}: no public constructor whose parameters can all be resolved.");
            }

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }

        /// <summary>
        /// The public constructor with the most parameters that can all be resolved, or null.
        /// <paramref name="visiting"/> holds the types being looked at, so a cycle counts as unresolvable.
        /// </summary>
        private ConstructorInfo FindConstructor(Type type, HashSet<Type> visiting)
        {
            if (!visiting.Add(type))
            {
                return null;
            }

            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, visiting)));
            visiting.Remove(type);
            return constructor;
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            var registration = Find(type, null);
            if (registration != null)
            {
                return registration.Instance != null || FindConstructor(registration.ImplementationType, visiting) != null;
            }

            return IsCreatable(type) && FindConstructor(type, visiting) != null;
        }

        private static bool IsCreatable(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters;
        }

        private class Registration
        {
            public Registration(Type implementationType, bool singleton)
            {
                ImplementationType = implementationType;
                Singleton = singleton;
            }

            public Type ImplementationType { get; }

            public bool Singleton { get; }

            public object Instance { get; set; }
        }
    }
}
