/*
 * Base for inventory nodes that expose an id, display name, type and lazily built arrays of child
 * locations and child VMs, which subclasses assign in their constructors. CallNoThrow runs a
 * delegate and, if it throws, logs the exception and returns the supplied fallback.
 */
using Configuration;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Models.Infrastructure;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization3.Core.InventoryAdapters;

public abstract class InventoryObjectBase : IInventoryObject
{
    /// <summary>
    /// Assigned by subclasses; CallNoThrow reports caught exceptions through it.
    /// </summary>
    protected IComponentLogger? _logger;

    public InfrastructureObjectId Id { get; protected set; }

    public Lazy<IInventoryObject[]> ChildLocations { get; protected set; }

    public Lazy<IInventoryObject[]> ChildVms { get; protected set; }

    public string DisplayName { get; protected set; }

    public abstract InventoryObjectType Type { get; }

    protected T CallNoThrow<T>(Func<T> func, string errorMessage, T defaultValue)
    {
        try
        {
            return func.Invoke();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, errorMessage);
            return defaultValue;
        }
    }
}
