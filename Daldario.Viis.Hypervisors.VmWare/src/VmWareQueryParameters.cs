/*
 * Holds a shared one-minute interval for invalidating query results.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
    using System;

    public static class VmWareQueryParameters
    {
        public static readonly TimeSpan ResultInvalidationInterval = TimeSpan.FromMinutes(1);
    }
}
