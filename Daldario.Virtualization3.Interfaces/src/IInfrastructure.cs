/*
 * Contract for one connectable infrastructure, built from InfrastructureInfo. It lets callers walk
 * the inventory from its root or look up objects by ID.
 */
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;

using System.Threading.Tasks;

namespace Daldario.Virtualization3.Interfaces;

public interface IInfrastructure
{
    InfrastructureInfo InfrastructureInfo { get; set; }

    IInventoryObject GetInventoryRoot();

    IInventoryObject GetInventoryObject(string objectId);

    /// <summary>
    /// Non-throwing counterpart of GetInventoryObject; the found object comes back through the out
    /// parameter.
    /// </summary>
    bool TryGetInventoryObject(string objectId, out IInventoryObject inventoryObject);

    Task ConnectAsync();

    void Disconnect();
}
