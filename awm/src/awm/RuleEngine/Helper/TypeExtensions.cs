/*
 * Finds extension methods whose first parameter type is exactly the given type. It scans a type
 * list that is cached once from all assemblies loaded in the AppDomain when first needed.
 * Assemblies loaded later never enter that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace zalnetec.awm.RuleEngine.Helper
{
    public static class TypeExtensions
    {
        private static readonly Lazy<List<Type>> assemblyTypes = new Lazy<List<Type>>(() => new List<Type>(AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
        ));

        public static MethodInfo[] GetExtensionMethods(this Type t)
        {
            // Extension methods live only in top-level, non-generic static classes, and static
            // classes count as sealed, so only those types are scanned. The exact type match skips
            // methods declared on base types or interfaces.
            var query = from type in assemblyTypes.Value
                        where type.IsSealed && !type.IsGenericType && !type.IsNested
                        from method in type.GetMethods(BindingFlags.Static
                                | BindingFlags.Public | BindingFlags.NonPublic)
                        where method.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), false)
                        where method.GetParameters()[0].ParameterType == t
                        select method;
            return query.ToArray<MethodInfo>();
        }
        public static MethodInfo GetExtensionMethod(this Type t, string methodName)
        {
            // Several methods can share a name; the first in assembly and type enumeration order
            // is returned, or null if none matches.
            var methods = t.GetExtensionMethods().Where(method => method.Name == methodName).ToList();
            if (methods.Any())
            {
                return methods.First();
            }

            return null;
        }
    }
}
