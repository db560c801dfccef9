/*
 * Null and emptiness checks written as plain methods, so they can be passed as method groups to
 * LINQ predicates.
 */
using System;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class Condition
    {
        public static bool IsNotNull(object argument) => argument != null;
        /// <summary>
        /// All returns true for an empty argument list, so a call with no arguments passes.
        /// </summary>
        public static bool AreNotNull(params object[] arguments) => arguments.All(IsNotNull);
        public static bool IsNotNullOrEmpty(string argument) => !String.IsNullOrEmpty(argument);
        public static bool AreNotNullOrEmpty(params string[] arguments) => arguments.All(IsNotNullOrEmpty);
    }
}
