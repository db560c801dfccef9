using System;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Interfaces;

/// <summary>
/// Selects which encapsulating areas an area-info lookup fills in; the default value requests none
/// of them.
/// </summary>
public struct RequestFilterParameters
{
    public bool FillHostInfo { get; set; }

    public bool FillClusterInfo { get; set; }

    public bool FillDatacenterInfo { get; set; }
}
public interface IActiveInfrastructure
{
    /// <summary>
    /// Model, that run this active infrastructure
    /// </summary>
    Infrastructure Model { get; }

    /// <summary>
    /// if we successfully logged in to infrastructure
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Start infrastructure's work
    /// </summary>
    void StartProcess();

    /// <summary>
    /// Stop infrastructure's work
    /// </summary>
    void StopProcess();

    /// <summary>
    /// Is this machine also known to active infrastructure
    /// </summary>
    /// <param name="uuid">Id to check</param>
    /// <returns>Is known or not</returns>
    bool IsContainsMachine(Guid uuid);

    /// <summary>
    /// Check if machine is contained in list of machines, controlled by current active infrastructure
    /// </summary>
    /// <param name="uuid">Machine's Id</param>
    /// <param name="machine">Machine's info</param>
    /// <returns>Result</returns>
    bool TryGetMachine(Guid uuid, out InventoryObject machine);

    /// <summary>
    /// Like TryGetMachine, reports the outcome through the return value; filter picks which of
    /// host, cluster and datacenter to fill.
    /// </summary>
    bool TryGetMachineAreasInfo(Guid uuid, out VirtualMachineEncapsulatingAreasInfo info, RequestFilterParameters filter);

    InventoryObject GetMachineHostInventoryObject(Guid vmId);

    FullInventory GetFullInventory();

    /// <summary>
    /// Narrows the full inventory to what the caller's virtual machine concerns.
    /// </summary>
    FullInventory GetFullInventoryForSpecificVm(InventoryCallerInfo inventoryCallerInfo);

    /// <summary>
    /// Returns the changes tracked for the given inventory version.
    /// </summary>
    Updates GetInventoryUpdates(int version);

    /// <summary>
    /// Same as GetInventoryUpdates, limited to what the caller's virtual machine concerns.
    /// </summary>
    Updates GetInventoryUpdatesForSpecificVm(int version, InventoryCallerInfo inventoryCallerInfo);
}
