/*
 * Acts as a small type registry. On the first Resolve, every concrete IDependencyProvider found in
 * the loaded assemblies registers interface-to-class mappings. After that, each Resolve call
 * creates a new instance of the mapped class.
 */
namespace Ellano.Dependency
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ellano.Core.Helpers;

    public interface IResolvable
    {
    }

    public interface IEllanoContainer
    {
        void RegisterType<TFrom, TTo>() where TTo : TFrom;
    }

    public interface IDependencyProvider
    {
        void BuildContainer(IEllanoContainer container);
    }

    public static class DependencyConfig
    {
        private class Container : IEllanoContainer
        {
            public readonly Dictionary<Type, Type> Types = new Dictionary<Type, Type>();

            public void RegisterType<TFrom, TTo>() where TTo : TFrom
            {
                // A later registration for the same type replaces an earlier one. Provider order
                // follows the order of the assembly scan.
                Types[typeof(TFrom)] = typeof(TTo);
            }
        }

        /// <summary>
        /// Lazy builds the map once, with thread-safe initialization by default, so the providers
        /// run a single time.
        /// </summary>
        private static readonly Lazy<Container> container = new Lazy<Container>(Build);

        private static Container Build()
        {
            var built = new Container();
            foreach (var type in new ReflectionHelper().FindClassesOfType<IDependencyProvider>(true))
                ((IDependencyProvider)Activator.CreateInstance(type, true)).BuildContainer(built);
            return built;
        }

        public static T Resolve<T>()
        {
            Type type;
            if (!container.Value.Types.TryGetValue(typeof(T), out type))
                throw new InvalidOperationException(typeof(T).FullName + " is not registered.");
            return (T)Activator.CreateInstance(type, true);
        }
    }
}
