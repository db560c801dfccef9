/*
 * Tracks changes to inventory objects through a property collector of its own. The constructor
 * creates that collector with a filter over a container view of the inventory types, then reads
 * updates once to move _version past the initial set. Each GetUpdates call fetches the changes
 * since the stored version and turns each object update into object content. It then maps enter,
 * modify and leave to Add, Modify and Delete updates, dropping any that cannot be converted.
 */
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization.VmWare.Extensions;
using VimApi;
using VmWareConnector;
using VmWareConnector.Exceptions;

namespace Daldario.Virtualization.VmWare;

public sealed class VmWareUpdatesHandler
{
    private readonly IComponentLogger _logger;
    private readonly IVimConnector _client;
    /// <summary>
    /// Passed by ref to GetUpdatesChunked, so each read can advance it and the next read continues
    /// from there.
    /// </summary>
    private string _version;
    private readonly ManagedObjectReference _infrastructurePropertyCollector;

    public VmWareUpdatesHandler(IVimConnector vimClient, IComponentLogger parentLogger)
    {
        _client = vimClient;
        _logger = parentLogger.CreateChildLogger(GetType());
        _infrastructurePropertyCollector = CreateInfrastructurePropertyCollector();
        _version = "";
        // Must run after the collector is assigned, because it reads from that collector, and it
        // completes before any GetUpdates call.
        DiscardInitialUpdates();
    }

    /// <summary>
    /// Because this is an iterator, nothing is fetched and _version does not advance until the
    /// result is enumerated, and each new enumeration fetches again.
    /// </summary>
    public IEnumerable<Update> GetUpdates()
    {
        ObjectUpdate[]? objectUpdates;

        objectUpdates = _client.GetUpdatesChunked(_infrastructurePropertyCollector, ref _version, _logger);

        if (objectUpdates is null)
        {
            // A null result produces an empty sequence.
            yield break;
        }

        foreach (var objectUpdate in objectUpdates)
        {
            TraceObjectUpdate(objectUpdate);

            var objectContent = new ObjectContent
            {
                obj = objectUpdate.obj, missingSet = objectUpdate.missingSet,
                propSet = objectUpdate.changeSet.ToPropSet()
            };

            Update? update;

            switch (objectUpdate.kind)
            {
                case ObjectUpdateKind.modify:
                    update = HandleObjectModification(objectContent);
                    break;
                case ObjectUpdateKind.enter:
                    update = HandleObjectAdding(objectContent);
                    break;
                case ObjectUpdateKind.leave:
                    update = HandleObjectRemoval(objectContent);
                    break;
                default:
                    _logger.Error($"Unknown update kind '{objectUpdate.kind}'");
                    // An unknown kind is skipped without producing an update.
                    continue;
            }

            // A null from a handler is logged and dropped, and the remaining object updates are
            // still processed.
            if (update?.Object is null)
            {
                _logger.Error($"Failed to handle an update with kind '{objectUpdate.kind}'");
            }
            else
            {
                yield return update;
            }
        }
    }

    private void DiscardInitialUpdates()
    {
        _logger.Debug($"Discarding initial updates...");
        _client.GetUpdatesChunked(_infrastructurePropertyCollector, ref _version, _logger);
    }

    private Update? HandleObjectAdding(ObjectContent objectContent)
    {
        var entity = objectContent.ToInventoryObject(_logger);

        if (entity == null)
        {
            _logger.Error($"entity == null, skipping object adding");
            return null;
        }

        return new Update {Operation = OperationType.Add, Object = entity};
    }

    private Update? HandleObjectRemoval(ObjectContent objectContent)
    {
        var entity = objectContent.ToInventoryObject(_logger);

        if (entity == null)
        {
            _logger.Error($"entity == null, skipping object removal");
            return null;
        }

        return new Update {Operation = OperationType.Delete, Object = entity};
    }

    private Update? HandleObjectModification(ObjectContent objectContent)
    {
        var entity = objectContent.ToInventoryObject(_logger);

        if (entity == null)
        {
            _logger.Error($"entity == null, skipping object modification");
            return null;
        }

        return new Update {Operation = OperationType.Modify, Object = entity};
    }

    private ManagedObjectReference CreateInfrastructurePropertyCollector()
    {
        var objectTypes = InventoryObjectsPropertySpec.Value.Select(x => x.type).ToArray();
        var view = VmWareCommon.CreateEntitiesView(_client, objectTypes, _logger);
        var propertyCollector = _client.CreatePropertyCollectorAsync(_client.ServiceContent.propertyCollector)
            .GetAwaiter().GetResult();

        // The filter is registered on the new collector. The container view is not destroyed,
        // because it remains the source of this filter.
        _client.CreateFilterAsync(
            propertyCollector,
            VmWareCommon.CreateEntitiesPropertyFilterSpec(view, InventoryObjectsPropertySpec.Value.ToArray()), false)
            .GetAwaiter().GetResult();
        return propertyCollector;
    }

    private void TraceObjectUpdate(ObjectUpdate objectUpdate)
    {
        // A null missingSet or changeSet prints as an empty list.
        var missingSetString = string.Join("; ", objectUpdate.missingSet?.Select(x => $"'{x.path}'")
                                                 ?? Enumerable.Empty<string>());

        var changeSetString = string.Join("; ", objectUpdate.changeSet?.Select(x =>
                                              $"{{name='{x.name}', op='{x.op}', val='{x.val}'}}")
                                          ?? Enumerable.Empty<string>());

        _logger.Trace($"Got an update with obj='{objectUpdate.obj}', kind='{objectUpdate.kind}', " +
                      $"missingSet: '{missingSetString}', changeSet: '{changeSetString}'");
    }
}
