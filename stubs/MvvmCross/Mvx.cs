// Stand-in for MvvmCross.Platform.Mvx (MvvmCross is served by no registry here): the IoC members that
// 016 App.cs, 013 Setup.cs/WebContentPositionManager.cs and 007 AudioLogger.cs call, written from those callers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<Type, Func<object>> Factories = new Dictionary<Type, Func<object>>();

        /// <summary>The implementation is built (its constructor arguments resolved) on the first Resolve, then kept.</summary>
        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            var lazy = new Lazy<object>(() => IocConstruct(typeof(TType)));
            Register(typeof(TInterface), () => lazy.Value);
        }

        /// <summary>Each Resolve or Create calls the factory again.</summary>
        public static void RegisterType<TInterface>(Func<TInterface> constructor)
            where TInterface : class
        {
            Register(typeof(TInterface), () => constructor());
        }

        internal static void RegisterSingleton<TInterface>(TInterface instance)
            where TInterface : class
        {
            Register(typeof(TInterface), () => instance);
        }

        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public static T Create<T>() where T : class
        {
            return Resolve<T>();
        }

        public static void TaggedTrace(string tag, string message, params object[] args)
        {
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            Trace.WriteLine(tag + ": " + text);
        }

        private static void Register(Type type, Func<object> factory)
        {
            lock (Sync)
            {
                Factories[type] = factory;
            }
        }

        private static object Resolve(Type type)
        {
            Func<object> factory;
            lock (Sync)
            {
                // An unregistered type throws InvalidOperationException in this stub, where
                // MvvmCross throws its own MvxIoCResolveException, so a catch written for one of
                // them does not catch the other.
                if (!Factories.TryGetValue(type, out factory))
                    throw new InvalidOperationException("Failed to resolve type " + type.FullName);
            }
            return factory();
        }

        private static object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
