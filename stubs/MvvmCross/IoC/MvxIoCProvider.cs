// Stand-in for MvvmCross 6 IoC (MvvmCross.IoC.IMvxIoCProvider / MvxIoCProvider): a type-keyed container with
// singletons, lazy singletons, per-resolve types and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Core;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    /// <summary>
    /// Only registered types resolve; an unregistered class is never built on the fly (Resolve throws,
    /// TryResolve returns false). A later registration of the same type replaces the earlier one.
    /// </summary>
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Creates a fresh, empty container, installs it as Mvx.IoCProvider and makes sure the
        /// singleton cache (string-to-type parser) exists.
        /// </summary>
        public static MvxIoCProvider Initialize()
        {
            MvxSingletonCache.Initialize();
            var provider = new MvxIoCProvider();
            Mvx.IoCProvider = provider;
            return provider;
        }

        public bool CanResolve<T>() where T : class
        {
            return CanResolve(typeof(T));
        }

        public bool CanResolve(Type type)
        {
            lock (_resolvers)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public T Resolve<T>() where T : class
        {
            return (T) Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out object resolved))
            {
                throw new InvalidOperationException($"Failed to resolve type {type.FullName}: it is not registered");
            }

            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            bool found = TryResolve(typeof(T), out object instance);
            resolved = (T) instance;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (_resolvers)
            {
                _resolvers.TryGetValue(type, out resolver);
            }

            // The resolver runs outside the lock, since building one service may resolve others.
            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public T IoCConstruct<T>() where T : class
        {
            return (T) IoCConstruct(typeof(T));
        }

        /// <summary>
        /// Uses the public constructor with the most parameters among those whose parameters are all
        /// registered or have a default value; defaults fill the unregistered ones.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue));
            if (constructor == null)
            {
                throw new InvalidOperationException($"Failed to construct {type.FullName}: no public constructor has only resolvable parameters");
            }

            object[] arguments = constructor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                .ToArray();
            return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            Register(typeof(TFrom), () => IoCConstruct(typeof(TTo)));
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            Register(typeof(TInterface), () => theObject);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), () => theConstructor());
        }

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            Register(tInterface, Lazily(theConstructor));
        }

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(IoCConstruct<TType>());
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers)
            {
                _resolvers[type] = resolver;
            }
        }

        /// <summary>
        /// Builds the instance on the first call and returns that same instance afterwards. A failed
        /// build is retried on the next call; a build that needs itself throws instead of recursing.
        /// </summary>
        internal static Func<object> Lazily(Func<object> factory)
        {
            object instance = null;
            bool constructing = false;
            object gate = new object();
            return () =>
            {
                lock (gate)
                {
                    if (instance == null)
                    {
                        if (constructing)
                        {
                            throw new InvalidOperationException("Circular dependency while constructing a lazy singleton");
                        }

                        constructing = true;
                        try
                        {
                            instance = factory();
                        }
                        finally
                        {
                            constructing = false;
                        }
                    }

                    return instance;
                }
            };
        }
    }
}
