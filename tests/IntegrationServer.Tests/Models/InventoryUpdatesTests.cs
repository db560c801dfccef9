/*
 * Checks that InventoryUpdatesHandler, after Initialize sets a baseline, returns from GetUpdates
 * only the objects that were added, deleted or modified, matched by Id. The snapshot passed to
 * GetUpdates then becomes the new baseline, so the same snapshot passed again yields no updates.
 */
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Models.Inventory;
using Xunit;

namespace IntegrationServer.Tests.Models;

public class InventoryUpdatesTests
{
    /// <summary>
    /// Sets only the Name property, so renaming an object is the only way it changes between
    /// snapshots.
    /// </summary>
    private static InventoryObject Object(string id, string parentId, InventoryObjectType type, string name) => new()
    {
        Id = id, ParentId = parentId, Type = type, Properties = { [PropertyKey.Name] = name }
    };

    [Fact]
    public void UpdatesHoldOnlyWhatChangedSinceThePreviousState()
    {
        var handler = new InventoryUpdatesHandler();
        handler.Initialize(new[]
        {
            Object("h1", "root", InventoryObjectType.Host, "esx1"),
            Object("vm1", "h1", InventoryObjectType.VirtualMachine, "web"),
            Object("vm2", "h1", InventoryObjectType.VirtualMachine, "db")
        });

        var updates = handler.GetUpdates(new[]
        {
            Object("h1", "root", InventoryObjectType.Host, "esx1"),
            Object("vm1", "h1", InventoryObjectType.VirtualMachine, "web-renamed"),
            Object("vm3", "h1", InventoryObjectType.VirtualMachine, "new"),
            Object("h2", "root", InventoryObjectType.Host, "esx2")
        });

        // Sorting the "Operation Id" strings makes the check independent of the handler's output
        // order. h1 is unchanged, so it has no entry.
        Assert.Equal(new[] { "Add h2", "Add vm3", "Delete vm2", "Modify vm1" },
            updates.Select(u => $"{u.Operation} {u.Object.Id}").OrderBy(x => x));
        // The same snapshot again gives nothing, which shows that the previous call replaced the
        // stored state.
        Assert.Empty(handler.GetUpdates(new[]
        {
            Object("h1", "root", InventoryObjectType.Host, "esx1"),
            Object("vm1", "h1", InventoryObjectType.VirtualMachine, "web-renamed"),
            Object("vm3", "h1", InventoryObjectType.VirtualMachine, "new"),
            Object("h2", "root", InventoryObjectType.Host, "esx2")
        }));
    }
}
