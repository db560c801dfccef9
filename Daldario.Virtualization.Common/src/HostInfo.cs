using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Host Info.
    /// </summary>
    public class HostInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HostInfo"/> class.
        /// </summary>
        /// <param name="host">Host.</param>
        /// <param name="machines">Machines.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="host" /> or <paramref name="machines"/> is null.</exception>
        public HostInfo(InventoryObject host, IEnumerable<InventoryObject> machines)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            if (machines == null)
            {
                throw new ArgumentNullException(nameof(machines));
            }

            Host = host;
            // The machines are copied into a new list, so later changes to the caller's sequence
            // do not show here.
            Machines = machines.ToList();
        }

        /// <summary>
        /// Gets host.
        /// </summary>
        public InventoryObject Host { get; }

        /// <summary>
        /// Gets machines.
        /// </summary>
        public List<InventoryObject> Machines { get; }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Exact type match means a derived HostInfo never equals a base one.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            if (obj == this)
            {
                return true;
            }

            var compared = (HostInfo)obj;
            // Equality rests only on Host.Equals, so two infos with different machine lists can
            // compare equal; machine changes are detected separately.
            return Host.Equals(compared.Host);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Matches Equals by hashing only the host.
            return Host.GetHashCode();
        }
    }
}
