/*
 * Reflection checks for concrete types and for type compatibility.
 */
using System;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class TypeExtensions
    {
        public static bool IsRealClass(this Type type) => type.IsInterface == false && type.IsAbstract == false;
        /// <summary>
        /// True when thisType can be assigned to isType: the type itself, a derived class, or an
        /// implementer of the interface.
        /// </summary>
        public static bool IsA(this Type thisType, Type isType) => isType.IsAssignableFrom(thisType);
        public static bool IsA<T>(this Type type) => type.IsA(typeof(T));
    }
}
