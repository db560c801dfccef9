/*
 * Finds the encapsulating areas info of a virtual machine by asking each connected infrastructure
 * in turn, returning the first infrastructure's answer that succeeds, or false with null when none
 * does.
 */
using System;
using System.Linq;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;

namespace Daldario.Virtualization.Core
{
    public class VirtualMachineEncapsulatingAreasInfoProvider : IVirtualMachineEncapsulatingAreasInfoProvider
    {
        private readonly IInfrastructuresManager _infrastructuresManager;

        public VirtualMachineEncapsulatingAreasInfoProvider(IInfrastructuresManager infrastructuresManager)
        {
            _infrastructuresManager = infrastructuresManager;
        }

        public bool TryGetVmEncapsulatingAreasInfo(
            Guid? biosUuid,
            RequestFilterParameters filter,
            out VirtualMachineEncapsulatingAreasInfo areasInfo
        )
        {
            // A null BIOS UUID skips the search entirely and falls through to the false result.
            if (biosUuid.HasValue)
            {
                var uuid = biosUuid.Value;
                // Disconnected infrastructures are filtered out here, so only connected ones are
                // asked for the machine.
                var connectedInfrastructures = _infrastructuresManager.GetInfrastructures()
                    .Where(i => i.InfrastructureForBalancing.IsConnected);

                foreach (IInfrastructureAdapter adapter in connectedInfrastructures)
                {
                    // The first infrastructure in the manager's order that knows the machine wins;
                    // later ones are not asked even if they also hold it.
                    if (adapter.InfrastructureForBalancing.TryGetMachineAreasInfo(uuid, out areasInfo, filter))
                    {
                        return true;
                    }
                }
            }

            // Also reached when no connected infrastructure recognised the UUID.
            areasInfo = null;
            return false;
        }
    }
}
