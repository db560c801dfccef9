// Part of the vCenter stand-in (VCenterStandIn.cs): the managed objects it keeps in memory and its
// property collector (retrieval through object and traversal specs, filters and their updates).
using System.Reflection;
using System.Xml;
using VimApi;

namespace HostStandIns.VCenter;

/// <summary>
/// A managed object: its type, id and properties. A property value may be a Func, read when asked.
/// </summary>
internal sealed class ManagedObject(string type, string id)
{
    public string Type { get; } = type;

    public string Id { get; } = id;

    public Dictionary<string, object?> Properties { get; } = new();

    public ManagedObjectReference Reference => new() { type = Type, Value = Id };

    public object? this[string name]
    {
        get => Properties.GetValueOrDefault(name) is Func<object?> read ? read() : Properties.GetValueOrDefault(name);
        set => Properties[name] = value;
    }
}

internal sealed class PropertyFilter(ManagedObject filter, string collectorKey, PropertyFilterSpec spec)
{
    public ManagedObject Filter { get; } = filter;

    public string CollectorKey { get; } = collectorKey;

    public PropertyFilterSpec Spec { get; } = spec;

    /// <summary>
    /// What the last update reported: object id → (reference, property → fingerprint, value).
    /// </summary>
    public Dictionary<string, (ManagedObjectReference Reference, Dictionary<string, (string Print, object? Value)> Properties)> Reported { get; set; } = new();
}

internal sealed class VCenterInventory
{
    /// <summary>
    /// Each type's base type: a property or traversal spec for a base type applies to its subtypes.
    /// </summary>
    private static readonly Dictionary<string, string> BaseTypes = new()
    {
        ["Folder"] = "ManagedEntity", ["Datacenter"] = "ManagedEntity", ["ComputeResource"] = "ManagedEntity",
        ["ClusterComputeResource"] = "ComputeResource", ["ResourcePool"] = "ManagedEntity", ["HostSystem"] = "ManagedEntity",
        ["VirtualMachine"] = "ManagedEntity", ["Datastore"] = "ManagedEntity", ["Network"] = "ManagedEntity",
        ["DistributedVirtualPortgroup"] = "Network", ["OpaqueNetwork"] = "Network", ["StoragePod"] = "Folder"
    };

    private readonly Dictionary<string, ManagedObject> _objects = new();
    private int _lastId;

    public Dictionary<string, PropertyFilter> Filters { get; } = new();

    public Dictionary<string, int> CollectorVersions { get; } = new();

    public ManagedObject Add(string type, string? id = null, string? name = null, ManagedObject? parent = null)
    {
        var managedObject = new ManagedObject(type, id ?? $"{type.ToLowerInvariant()}-{++_lastId}");
        _objects[managedObject.Id] = managedObject;
        if (IsA(type, "ManagedEntity"))
        {
            managedObject["name"] = name;
            managedObject["parent"] = parent?.Reference;
            managedObject["effectiveRole"] = new[] { VCenterStandIn.AdminRoleId };
        }

        return managedObject;
    }

    public ManagedObject Get(ManagedObjectReference? reference) =>
        reference?.Value is { } id && _objects.TryGetValue(id, out var managedObject) && managedObject.Type == reference.type
            ? managedObject
            : throw new VimFaultException(new ManagedObjectNotFound(), $"The object '{reference}' has already been deleted or has not been completely created");

    public void Remove(ManagedObject managedObject) => _objects.Remove(managedObject.Id);

    public IEnumerable<ManagedObject> OfType(string type) => _objects.Values.Where(managedObject => IsA(managedObject.Type, type));

    public static bool IsA(string type, string? wanted)
    {
        for (string? current = type; current != null; current = BaseTypes.GetValueOrDefault(current))
        {
            if (current == wanted)
            {
                return true;
            }
        }

        return false;
    }

    public static IEnumerable<ManagedObjectReference> References(object? value) => value switch
    {
        ManagedObjectReference reference => new[] { reference },
        IEnumerable<ManagedObjectReference> references => references,
        _ => Enumerable.Empty<ManagedObjectReference>()
    };

    /// <summary>
    /// A property by its path: a name the object keeps whole ("hardware.cpuInfo"), or a name and
    /// the fields below it ("config.vAppConfig.product").
    /// </summary>
    public static object? GetProperty(ManagedObject managedObject, string path)
    {
        if (managedObject.Properties.ContainsKey(path))
        {
            return managedObject[path];
        }

        var parts = path.Split('.');
        var value = managedObject[parts[0]];
        foreach (var part in parts.Skip(1))
        {
            // A field name that the value's type does not have gives null here, so that path is
            // left out of the answer. vCenter answers a property spec whose path its type does not
            // have with an InvalidProperty fault.
            value = value?.GetType().GetField(part, BindingFlags.Public | BindingFlags.Instance)?.GetValue(value);
        }

        return value;
    }

    /// <summary>
    /// The objects the filter selects, each with the properties its property specs ask for. An
    /// object is reported when a property spec names its type; unset properties are left out.
    /// </summary>
    public List<ObjectContent> Retrieve(PropertyFilterSpec spec)
    {
        var namedSpecs = new Dictionary<string, TraversalSpec>();
        CollectNamedSpecs(spec.objectSet?.SelectMany(objectSpec => objectSpec.selectSet ?? Array.Empty<SelectionSpec>()), namedSpecs);

        var selected = new List<ManagedObject>();
        var visited = new HashSet<(string, TraversalSpec)>();
        foreach (var objectSpec in spec.objectSet ?? Array.Empty<ObjectSpec>())
        {
            var root = Get(objectSpec.obj);
            if (!(objectSpec.skipSpecified && objectSpec.skip))
            {
                selected.Add(root);
            }

            Traverse(root, objectSpec.selectSet, namedSpecs, visited, selected);
        }

        return selected.Distinct()
            .Select(managedObject => (managedObject, paths: (spec.propSet ?? Array.Empty<PropertySpec>())
                .Where(propertySpec => IsA(managedObject.Type, propertySpec.type))
                .SelectMany(propertySpec => propertySpec.pathSet ?? Array.Empty<string>())
                .ToList()))
            .Where(found => (spec.propSet ?? Array.Empty<PropertySpec>()).Any(propertySpec => IsA(found.managedObject.Type, propertySpec.type)))
            .Select(found => new ObjectContent
            {
                obj = found.managedObject.Reference,
                propSet = found.paths.Distinct()
                    .Select(path => new DynamicProperty { name = path, val = GetProperty(found.managedObject, path) })
                    .Where(property => property.val != null)
                    .ToArray()
            })
            .ToList();
    }

    private void Traverse(ManagedObject from, SelectionSpec[]? selectSet, Dictionary<string, TraversalSpec> namedSpecs,
        HashSet<(string, TraversalSpec)> visited, List<ManagedObject> selected)
    {
        foreach (var selection in selectSet ?? Array.Empty<SelectionSpec>())
        {
            var traversal = selection as TraversalSpec ?? namedSpecs.GetValueOrDefault(selection.name ?? string.Empty);
            if (traversal == null || !IsA(from.Type, traversal.type) || !visited.Add((from.Id, traversal)))
            {
                continue;
            }

            foreach (var target in References(GetProperty(from, traversal.path)).Select(Get))
            {
                if (!(traversal.skipSpecified && traversal.skip))
                {
                    selected.Add(target);
                }

                Traverse(target, traversal.selectSet, namedSpecs, visited, selected);
            }
        }
    }

    private static void CollectNamedSpecs(IEnumerable<SelectionSpec>? selections, Dictionary<string, TraversalSpec> namedSpecs)
    {
        foreach (var traversal in (selections ?? Enumerable.Empty<SelectionSpec>()).OfType<TraversalSpec>())
        {
            if (traversal.name == null || namedSpecs.TryAdd(traversal.name, traversal))
            {
                CollectNamedSpecs(traversal.selectSet, namedSpecs);
            }
        }
    }

    /// <summary>
    /// The changes of the collector's filters since they last reported: with an empty version, the
    /// whole state as "enter". Null when nothing changed.
    /// </summary>
    public UpdateSet? CollectUpdates(string collectorKey, string? version, Func<object?, string> fingerprint)
    {
        var filterUpdates = new List<PropertyFilterUpdate>();
        foreach (var filter in Filters.Values.Where(filter => filter.CollectorKey == collectorKey))
        {
            var current = Retrieve(filter.Spec).ToDictionary(content => content.obj.Value, content => (Reference: content.obj,
                Properties: (content.propSet ?? Array.Empty<DynamicProperty>()).ToDictionary(property => property.name, property => (Print: fingerprint(property.val), Value: property.val))));
            // Any non-empty version is treated as "the last answer arrived", and its value is
            // never compared with CollectorVersions. vCenter reports the changes made since the
            // version the client passes.
            var previous = string.IsNullOrEmpty(version) ? new() : filter.Reported;
            filter.Reported = current;

            var updates = current.Where(pair => !previous.ContainsKey(pair.Key))
                .Select(pair => Update(ObjectUpdateKind.enter, pair.Value.Reference, pair.Value.Properties.Select(property => Change(property.Key, property.Value.Value))))
                .Concat(previous.Where(pair => !current.ContainsKey(pair.Key))
                    .Select(pair => Update(ObjectUpdateKind.leave, pair.Value.Reference, Enumerable.Empty<PropertyChange>())))
                .Concat(current.Where(pair => previous.ContainsKey(pair.Key))
                    .Select(pair => Update(ObjectUpdateKind.modify, pair.Value.Reference,
                        pair.Value.Properties.Where(property => previous[pair.Key].Properties.GetValueOrDefault(property.Key).Print != property.Value.Print)
                            .Select(property => Change(property.Key, property.Value.Value))
                            .Concat(previous[pair.Key].Properties.Keys.Except(pair.Value.Properties.Keys)
                                .Select(name => new PropertyChange { name = name, op = PropertyChangeOp.indirectRemove }))))
                    .Where(update => update.changeSet.Length > 0))
                .ToArray();
            if (updates.Length > 0)
            {
                filterUpdates.Add(new PropertyFilterUpdate { filter = filter.Filter.Reference, objectSet = updates });
            }
        }

        if (filterUpdates.Count == 0)
        {
            return null;
        }

        var next = CollectorVersions.GetValueOrDefault(collectorKey) + 1;
        CollectorVersions[collectorKey] = next;
        return new UpdateSet { version = next.ToString(), filterSet = filterUpdates.ToArray() };
    }

    private static ObjectUpdate Update(ObjectUpdateKind kind, ManagedObjectReference reference, IEnumerable<PropertyChange> changes) =>
        new() { kind = kind, obj = reference, changeSet = changes.ToArray() };

    private static PropertyChange Change(string name, object? value) => new() { name = name, op = PropertyChangeOp.assign, val = value };

    /// <summary>
    /// An enum value whose type the clients do not know, sent as xsi:type and text.
    /// </summary>
    public static XmlNode[] EnumValue(string type, string value)
    {
        var document = new XmlDocument();
        var typeAttribute = document.CreateAttribute("xsi", "type", "http://www.w3.org/2001/XMLSchema-instance");
        typeAttribute.Value = type;
        return new XmlNode[] { typeAttribute, document.CreateTextNode(value) };
    }
}

/// <summary>
/// A fault the server answers with (in a SOAP fault, or in a failed task's info).
/// </summary>
internal sealed class VimFaultException(MethodFault fault, string message) : Exception(message)
{
    public MethodFault Fault { get; } = fault;
}
