/*
 * Looks up encapsulating-areas info for a virtual machine by an optional BIOS UUID, shaped by a
 * request filter.
 */
using System;
using Daldario.Virtualization.Common;

namespace Daldario.Virtualization.Interfaces;

public interface IVirtualMachineEncapsulatingAreasInfoProvider
{
    bool TryGetVmEncapsulatingAreasInfo(
        Guid? biosUuid,
        RequestFilterParameters filter,
        out VirtualMachineEncapsulatingAreasInfo info);
}
