using System;
using System.Linq;
using System.Reflection;

namespace ALRATO.Shared
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Gets a property including properties on interface and base classes.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="name">Name of the property.</param>
        /// <param name="parameterTypes">Types of the properties parameters (in case of indexed properties), may be <c>null</c>.</param>
        /// <returns></returns>
        public static PropertyInfo GetPropertyRecursive(this Type type, string name, Type[] parameterTypes = null)
        {
            PropertyInfo pi;
            if (parameterTypes == null)
            {
                // GetProperty throws AmbiguousMatchException when several properties share this
                // name, e.g. indexers overloaded by parameter type. Passing parameterTypes picks
                // one of them.
                pi = type.GetProperty(name);
            }
            else
            {
                pi = type.GetProperty(name, parameterTypes);
            }

            if (pi == null)
            {
                // Interfaces have no BaseType. For classes the base chain is searched before any
                // interface, so a class property wins over an interface property of the same name.
                if (!type.IsInterface)
                {
                    Type baseType = type.BaseType;
                    if (null != baseType)
                    {
                        pi = GetPropertyRecursive(baseType, name, parameterTypes);
                        if (null != pi)
                        {
                            return pi;
                        }
                    }
                }
                // GetProperty on an interface does not return members of inherited interfaces, so
                // each implemented interface is searched on its own.
                foreach (var intface in type.GetInterfaces())
                {
                    pi = GetPropertyRecursive(intface, name, parameterTypes);
                    if (null != pi)
                    {
                        return pi;
                    }
                }
            }
            return pi;
        }

        /// <summary>
        /// Returns the fullname of the <see cref="Type"/>. If type is <see cref="Nullable{T}"/>, format like <c>System.Nullable{System.DateTime}</c> is returned.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GetCodeFullname(this Type t)
        {
            // Example: int?[] gives System.Nullable<System.Int32>[]. Other arrays fall through to
            // FullName, e.g. System.Int32[].
            if (t.IsArray)
            {
                Type elementType = t.GetElementType();
                if (elementType.IsGenericType && elementType.FullName.StartsWith(typeof(Nullable<>).FullName))
                {
                    Type valueType = elementType.GenericTypeArguments[0];
                    return @"System.Nullable<" + valueType.GetCodeFullname() + @">[]";
                }
            }

            if (!t.IsGenericType)
            {
                // Non-generic types use FullName, with System.Void written as void.
                return t.FullName.Replace("System.Void", "void");
            }

            // Generic definitions carry an arity suffix such as List`1. It is cut off and the
            // arguments are formatted recursively, e.g.
            // System.Collections.Generic.List<System.Int32>.
            string name = t.GetGenericTypeDefinition().FullName;
            string typeName = name.Substring(0, name.IndexOf('`'));
            string arguments = string.Join(", ", t.GetGenericArguments().Select(type => GetCodeFullname(type)).ToArray());
            return typeName + "<" + arguments + ">";
        }
    }
}
