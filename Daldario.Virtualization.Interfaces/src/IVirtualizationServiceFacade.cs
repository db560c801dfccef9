/*
 * Describes a disposable connection to a virtualization service: it connects with an address and
 * credentials, exposes service info, and returns inventory objects and updates as read-only
 * collections.
 */
using System;
using System.Collections.Generic;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models.Inventory;

namespace Daldario.Virtualization.Interfaces;

public interface IVirtualizationServiceFacade : IDisposable
{
    VirtualizationServiceInfo ServiceInfo { get; }

    void Connect(ServiceAddress address, string username, string password);

    void Disconnect();

    IReadOnlyCollection<InventoryObject> GetInventoryObjects();

    IReadOnlyCollection<Update> GetUpdates();
}
