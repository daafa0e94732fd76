/*
 * Scans the assemblies already loaded in the current AppDomain for classes assignable to a given
 * type, and can drop abstract ones. The generic overload forwards to the Type overload.
 */
namespace Ellano.Core.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public interface IReflectionHelper
    {
        IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses);
        IEnumerable<Type> FindClassesOfType(Type assignTypeFrom, bool onlyConcreteClasses);
    }

    public class ReflectionHelper : IReflectionHelper
    {
        public IEnumerable<Type> FindClassesOfType<T>(bool onlyConcreteClasses)
        {
            return FindClassesOfType(typeof(T), onlyConcreteClasses);
        }

        public IEnumerable<Type> FindClassesOfType(Type assignTypeFrom, bool onlyConcreteClasses)
        {
            var result = new List<Type>();
            // Only assemblies already loaded are seen, so a class in an assembly that has not been
            // loaded yet is not found. Dynamic assemblies are filtered out.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                // When some types fail to load, the exception still holds the types that did load,
                // with null entries for the failures. Those loaded types are kept, so one bad type
                // does not hide the whole assembly.
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                result.AddRange(types.Where(t => t.IsClass && assignTypeFrom.IsAssignableFrom(t) && (!onlyConcreteClasses || !t.IsAbstract)));
            }
            return result;
        }
    }
}
