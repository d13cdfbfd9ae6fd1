// Stand-in for MvvmCross's IoC container (Mvx.IoCProvider): register a type, a lazy singleton or an instance, and resolve it.
using System;
using System.Collections.Generic;

namespace MvvmCross
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        bool CanResolve<T>() where T : class;
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        readonly Dictionary<Type, Func<object>> factories = new Dictionary<Type, Func<object>>();

        public T Resolve<T>() where T : class
        {
            // A type with no registration throws InvalidOperationException here, where MvvmCross
            // throws its own MvxIoCResolveException.
            Func<object> f;
            lock (factories)
                if (!factories.TryGetValue(typeof(T), out f))
                    throw new InvalidOperationException("No registration for " + typeof(T).FullName);
            return (T)f();
        }

        public bool CanResolve<T>() where T : class { lock (factories) return factories.ContainsKey(typeof(T)); }

        /// <summary>
        /// Builds TType with its parameterless constructor, public or not, where MvvmCross picks a
        /// constructor and resolves its parameters from the container.
        /// </summary>
        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Set(typeof(TInterface), () => Activator.CreateInstance(typeof(TType), true));

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => Set(typeof(TInterface), () => theObject);

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => LazyConstructAndRegisterSingleton<TInterface>(() => (TInterface)Activator.CreateInstance(typeof(TType), true));

        public void LazyConstructAndRegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(constructor);
            Set(typeof(TInterface), () => lazy.Value);
        }

        void Set(Type t, Func<object> f) { lock (factories) factories[t] = f; }
    }

    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider { get; } = new MvxIoCProvider();

        public static T Resolve<T>() where T : class => IoCProvider.Resolve<T>();
    }
}
