using System.Collections.Generic;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Host info comparer by Id.
    /// </summary>
    public class HostInfoIdEqualityComparer : IEqualityComparer<HostInfo>
    {
        /// <summary>
        /// Statically initializes the <see cref="HostInfoIdEqualityComparer"/> class.
        /// </summary>
        static HostInfoIdEqualityComparer()
        {
            Instance = new HostInfoIdEqualityComparer();
        }

        /// <summary>
        /// Gets instance.
        /// </summary>
        public static IEqualityComparer<HostInfo> Instance { get; }

        /// <inheritdoc />
        public bool Equals(HostInfo x, HostInfo y)
        {
            // Covers two nulls and the same instance before any member access.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Hosts match by Id alone, so a host whose other fields changed still counts as the
            // same host.
            return x.Host.Id == y.Host.Id;
        }

        /// <inheritdoc />
        public int GetHashCode(HostInfo obj)
        {
            // A null obj or a null Host throws here.
            return obj.Host.Id.GetHashCode();
        }
    }
}
