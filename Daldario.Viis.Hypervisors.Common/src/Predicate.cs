/*
 * Supplies a condition delegate that always returns true, for places that take a Func<bool>.
 */
using System;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class Predicate
    {
        public static Func<bool> AlwaysTrue => () => true;
    }
}
