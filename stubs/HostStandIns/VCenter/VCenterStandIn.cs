// Stands in for a VMware vCenter server: the vim25 SOAP service at POST /sdk (namespace urn:vim25,
// the session in the vmware_soap_session cookie) with the operations that Daldario.Viis.Hypervisors.VmWare, Daldario.Virtualization.VmWare and the
// VmWareConnector call, and the disk upload to an import lease's URL (POST /nfc/{lease}/{file}).
// One datacenter with one standalone host, a datastore, a network, a web server VM and an SVM (a
// VM whose vApp product's full version starts "KSV LightAgent SVM") are kept in memory and changed
// by the calls; tasks end at once. Settings: vcenter:user, vcenter:password, vcenter:https=true
// (the clients use HTTPS), vcenter:guestIp: the address a powered-on VM reports (default
// 127.0.0.1, where the SSH test host answers for an SVM) unless it was customized with a fixed one.
// The request and answer bodies are read and written with the XmlSerializer types of VimApi.
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using VimApi;

namespace HostStandIns.VCenter;

public class VCenterStandIn : IStandIn
{
    public const int AdminRoleId = -1;

    private const string SessionCookie = "vmware_soap_session";
    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Vim = "urn:vim25";
    private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

    private static readonly Type[] KnownTypes = typeof(DynamicData).Assembly.GetTypes()
        .Where(type => type.IsPublic && !type.IsEnum && type.GetCustomAttributes(typeof(XmlTypeAttribute), false).Length > 0)
        .Concat(new[] { typeof(AuthorizationRole[]), typeof(int[]), typeof(Tag[]), typeof(VAppProductInfo[]), typeof(ManagedObjectReference[]), typeof(string[]) })
        .ToArray();

    private static readonly ConcurrentDictionary<(Type, string), XmlSerializer> Serializers = new();

    private readonly object _lock = new();
    private readonly VCenterInventory _inventory = new();
    private readonly Dictionary<string, string> _sessions = new();
    private readonly Dictionary<string, string> _guestAddresses = new();
    private readonly Dictionary<string, List<ObjectContent>> _pages = new();
    private string _user = "", _password = "", _guestIp = "", _thumbprint = "";
    private int _port;
    private ServiceContent _content = new();
    private ManagedObject _host = null!, _resourcePool = null!, _datastore = null!;

    public string Name => "vcenter";

    public void Map(WebApplication app)
    {
        (_user, _password) = StandInHost.Credentials(app, Name);
        _guestIp = app.Configuration["vcenter:guestIp"] ?? "127.0.0.1";
        var certificate = app.Services.GetService<X509Certificate2>();
        _thumbprint = certificate == null ? "" : string.Join(":", Convert.FromHexString(certificate.Thumbprint).Select(b => b.ToString("X2")));
        CreateInventory();

        app.MapPost("/sdk", async context =>
        {
            var request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted);
            var operation = request.Root!.Element(Soap + "Body")!.Elements().First();
            var session = context.Request.Cookies[SessionCookie]?.Trim('"');
            _port = context.Request.Host.Port ?? 443;
            XElement body;
            try
            {
                body = await Handle(operation, session, context.Response);
            }
            catch (VimFaultException fault)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                body = new XElement(Soap + "Fault", new XElement("faultcode", "ServerFaultCode"), new XElement("faultstring", fault.Message),
                    new XElement("detail", Serialize(fault.Fault, typeof(MethodFault), Vim + (fault.Fault.GetType().Name + "Fault"))));
            }

            context.Response.ContentType = "text/xml; charset=utf-8";
            await context.Response.WriteAsync(new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soapenv", Soap), new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                new XElement(Soap + "Body", body))).ToString(SaveOptions.DisableFormatting));
        });

        app.MapPost("/nfc/{lease}/{file}", async (string lease, string file, HttpContext context) =>
        {
            // The uploaded disk is read and counted but not kept. Only its size reaches the
            // machine's diskSize and the datastore's free space, whereas vCenter stores the disk's
            // contents on the datastore.
            var buffer = new byte[81920];
            long size = 0;
            for (int read; (read = await context.Request.Body.ReadAsync(buffer, context.RequestAborted)) > 0;)
            {
                size += read;
            }

            lock (_lock)
            {
                var leaseObject = _inventory.OfType("HttpNfcLease").FirstOrDefault(found => found.Id == lease);
                if (leaseObject == null || ((XmlNode[])leaseObject["state"]!)[1].InnerText != "ready")
                {
                    return Results.NotFound();
                }

                var virtualMachine = _inventory.Get(((HttpNfcLeaseInfo)leaseObject["info"]!).entity);
                virtualMachine["diskSize"] = size;
                var summary = (DatastoreSummary)_datastore["summary"]!;
                summary.freeSpace -= size;
                return Results.Ok();
            }
        });
    }

    private async Task<XElement> Handle(XElement operation, string? session, HttpResponse response)
    {
        var name = operation.Name.LocalName;
        if (name is not ("RetrieveServiceContent" or "Login") && (session == null || !_sessions.ContainsKey(session)))
        {
            throw new VimFaultException(new NotAuthenticated(), "The session is not authenticated.");
        }

        if (name == "WaitForUpdatesEx")
        {
            return Answer(name, await WaitForUpdates(Arg<ManagedObjectReference>(operation, "_this"), Text(operation, "version"),
                Arg<WaitOptions>(operation, "options"), session!));
        }

        lock (_lock)
        {
            var target = name is "RetrieveServiceContent" or "Login" ? null : _inventory.Get(Arg<ManagedObjectReference>(operation, "_this"));
            // ShutdownGuest sets the machine to powered off before it answers. vCenter only asks
            // VMware Tools in the guest to shut down and returns without waiting for that to
            // finish.
            return Answer(name, name switch
            {
                "RetrieveServiceContent" => _content,
                "Login" => Login(Text(operation, "userName"), Text(operation, "password"), response),
                "Logout" => Logout(session!),
                "CurrentTime" => DateTime.UtcNow,
                "RetrieveProperties" => Args<PropertyFilterSpec>(operation, "specSet").SelectMany(_inventory.Retrieve).ToArray(),
                "RetrievePropertiesEx" => RetrieveResult(Args<PropertyFilterSpec>(operation, "specSet").SelectMany(_inventory.Retrieve).ToList(),
                    Arg<RetrieveOptions>(operation, "options")),
                "ContinueRetrievePropertiesEx" => ContinueRetrieve(Text(operation, "token")),
                "CreatePropertyCollector" => _inventory.Add("PropertyCollector").Reference,
                "CreateFilter" => CreateFilter(target!, Arg<PropertyFilterSpec>(operation, "spec")!, session!),
                "DestroyPropertyFilter" => Destroy(target!),
                "CreateContainerView" => CreateContainerView(_inventory.Get(Arg<ManagedObjectReference>(operation, "container")),
                    Args<string>(operation, "type"), Text(operation, "recursive") == "true"),
                "DestroyView" => Destroy(target!),
                "QueryDvsConfigTarget" => new DVSManagerDvsConfigTarget
                {
                    distributedVirtualPortgroup = _inventory.OfType("DistributedVirtualPortgroup")
                        .Select(portgroup => new DistributedVirtualPortgroupInfo { portgroupKey = portgroup.Id, portgroupType = "earlyBinding" }).ToArray()
                },
                "ReconfigureAutostart" => ReconfigureAutostart(target!, Arg<HostAutoStartManagerConfig>(operation, "spec")!),
                "CreateImportSpec" => CreateImportSpec(Text(operation, "ovfDescriptor"), Arg<OvfCreateImportSpecParams>(operation, "cisp")!),
                "ImportVApp" => ImportVApp(target!, (VirtualMachineImportSpec)Arg<ImportSpec>(operation, "spec")!,
                    _inventory.Get(Arg<ManagedObjectReference>(operation, "folder")), _inventory.Get(Arg<ManagedObjectReference>(operation, "host"))),
                "HttpNfcLeaseProgress" => SetProperty(target!, "transferProgress", int.Parse(Text(operation, "percent"))),
                "HttpNfcLeaseComplete" => SetProperty(target!, "state", VCenterInventory.EnumValue("HttpNfcLeaseState", "done")),
                "HttpNfcLeaseAbort" => AbortLease(target!),
                "ReconfigVM_Task" => RunTask(name, () => Reconfigure(target!, Arg<VirtualMachineConfigSpec>(operation, "spec")!)),
                "PowerOnVM_Task" => RunTask(name, () => SetPowerState(target!, VirtualMachinePowerState.poweredOn)),
                "PowerOffVM_Task" => RunTask(name, () => SetPowerState(target!, VirtualMachinePowerState.poweredOff)),
                "SuspendVM_Task" => RunTask(name, () => SetPowerState(target!, VirtualMachinePowerState.suspended)),
                "ShutdownGuest" => SetPowerState(target!, VirtualMachinePowerState.poweredOff),
                "CustomizeVM_Task" => RunTask(name, () => Customize(target!, Arg<CustomizationSpec>(operation, "spec")!)),
                "Destroy_Task" => RunTask(name, () => DestroyVirtualMachine(target!)),
                _ => throw new VimFaultException(new RuntimeFault(), $"The stand-in does not answer {name}")
            });
        }
    }

    private void CreateInventory()
    {
        var serviceInstance = _inventory.Add("ServiceInstance", "ServiceInstance");
        var rootFolder = _inventory.Add("Folder", "group-d1", "Datacenters");
        var datacenter = _inventory.Add("Datacenter", "datacenter-1", "Datacenter", rootFolder);
        var vmFolder = _inventory.Add("Folder", "group-v1", "vm", datacenter);
        var hostFolder = _inventory.Add("Folder", "group-h1", "host", datacenter);
        var datastoreFolder = _inventory.Add("Folder", "group-s1", "datastore", datacenter);
        var networkFolder = _inventory.Add("Folder", "group-n1", "network", datacenter);
        var computeResource = _inventory.Add("ComputeResource", "domain-s1", "127.0.0.1", hostFolder);
        _resourcePool = _inventory.Add("ResourcePool", "resgroup-1", "Resources", computeResource);
        _host = _inventory.Add("HostSystem", "host-1", "127.0.0.1", computeResource);
        _datastore = _inventory.Add("Datastore", "datastore-1", "datastore1", datastoreFolder);
        var network = _inventory.Add("Network", "network-1", "VM Network", networkFolder);
        var autoStartManager = _inventory.Add("HostAutoStartManager", "ha-autostartmgr-1");

        rootFolder["childEntity"] = new[] { datacenter.Reference };
        datacenter["vmFolder"] = vmFolder.Reference;
        datacenter["hostFolder"] = hostFolder.Reference;
        datacenter["datastoreFolder"] = datastoreFolder.Reference;
        datacenter["networkFolder"] = networkFolder.Reference;
        vmFolder["childEntity"] = Array.Empty<ManagedObjectReference>();
        hostFolder["childEntity"] = new[] { computeResource.Reference };
        datastoreFolder["childEntity"] = new[] { _datastore.Reference };
        networkFolder["childEntity"] = new[] { network.Reference };
        computeResource["host"] = new[] { _host.Reference };
        computeResource["resourcePool"] = _resourcePool.Reference;
        _resourcePool["vm"] = Array.Empty<ManagedObjectReference>();
        _resourcePool["runtime"] = new ResourcePoolRuntimeInfo { memory = new ResourcePoolResourceUsage { unreservedForVm = 24L << 30 } };
        _host["runtime"] = new HostRuntimeInfo { connectionState = HostSystemConnectionState.connected, powerState = HostSystemPowerState.poweredOn };
        _host["summary"] = new HostListSummary
        {
            hardware = new HostHardwareSummary { memorySize = 32L << 30 },
            quickStats = new HostListSummaryQuickStats { overallMemoryUsage = 4096, overallMemoryUsageSpecified = true }
        };
        _host["hardware.cpuInfo"] = new HostCpuInfo { numCpuPackages = 2, numCpuCores = 16 };
        _host["configManager"] = new HostConfigManager { autoStartManager = autoStartManager.Reference };
        _host["datastore"] = new[] { _datastore.Reference };
        _host["network"] = new[] { network.Reference };
        _host["vm"] = Array.Empty<ManagedObjectReference>();
        _datastore["summary"] = new DatastoreSummary { name = "datastore1", freeSpace = 100L << 30, accessible = true };
        network["tag"] = Array.Empty<Tag>();
        autoStartManager["config"] = new HostAutoStartManagerConfig { powerInfo = Array.Empty<AutoStartPowerInfo>() };

        var authorizationManager = _inventory.Add("AuthorizationManager", "AuthorizationManager");
        authorizationManager["roleList"] = new[]
        {
            new AuthorizationRole { roleId = AdminRoleId, name = "Admin", privilege = new[] { "System.Anonymous", "System.Read", "System.View", "VirtualMachine.Inventory.Create" } }
        };
        _content = new ServiceContent
        {
            rootFolder = rootFolder.Reference,
            propertyCollector = _inventory.Add("PropertyCollector", "propertyCollector").Reference,
            viewManager = _inventory.Add("ViewManager", "ViewManager").Reference,
            about = new AboutInfo
            {
                fullName = "VMware vCenter Server 7.0.3 stand-in", version = "7.0.3", osType = "linux-x64", apiType = "VirtualCenter",
                apiVersion = "7.0.3.0", instanceUuid = Guid.NewGuid().ToString()
            },
            sessionManager = _inventory.Add("SessionManager", "SessionManager").Reference,
            authorizationManager = authorizationManager.Reference,
            fileManager = _inventory.Add("FileManager", "FileManager").Reference,
            ovfManager = _inventory.Add("OvfManager", "OvfManager").Reference,
            dvSwitchManager = _inventory.Add("DistributedVirtualSwitchManager", "DVSManager").Reference
        };
        serviceInstance["content"] = _content;

        var webServer = AddVirtualMachine("web server", vmFolder, null, 2048);
        var svm = AddVirtualMachine("svm-1", vmFolder, new VmConfigSpec { product = new[] { new VAppProductSpec { info = new VAppProductInfo { version = "6.2.0.100", fullVersion = "KSV LightAgent SVM 6.2.0.100" } } } }, 2048);
        foreach (var virtualMachine in new[] { webServer, svm })
        {
            Reconfigure(virtualMachine, new VirtualMachineConfigSpec
            {
                deviceChange = new[] { Device(new VirtualDevice(), "Hard disk 1"), Device(new VirtualVmxnet3 { addressType = "generated", backing = NetworkBacking() }, "Network adapter 1") }
            });
        }

        SetPowerState(webServer, VirtualMachinePowerState.poweredOn);
    }

    private UserSession Login(string userName, string password, HttpResponse response)
    {
        if (userName != _user || password != _password)
        {
            throw new VimFaultException(new InvalidLogin(), "Cannot complete login due to an incorrect user name or password.");
        }

        var key = Guid.NewGuid().ToString();
        _sessions[key] = userName;
        response.Headers.SetCookie = $"{SessionCookie}=\"{key}\"; Path=/; HttpOnly; Secure";
        return new UserSession { key = key, userName = userName };
    }

    private object? Logout(string session)
    {
        _sessions.Remove(session);
        return null;
    }

    /// <summary>
    /// One page of the objects, at most maxObjects; the rest is kept under the answer's token.
    /// </summary>
    private RetrieveResult? RetrieveResult(List<ObjectContent> objects, RetrieveOptions? options)
    {
        if (objects.Count == 0)
        {
            return null;
        }

        var pageSize = options is { maxObjectsSpecified: true, maxObjects: > 0 } ? options.maxObjects : objects.Count;
        string? token = null;
        if (objects.Count > pageSize)
        {
            token = Guid.NewGuid().ToString();
            _pages[token] = objects.Skip(pageSize).ToList();
        }

        return new RetrieveResult { objects = objects.Take(pageSize).ToArray(), token = token };
    }

    private RetrieveResult? ContinueRetrieve(string token) =>
        _pages.Remove(token, out var rest)
            ? RetrieveResult(rest, null)
            : throw new VimFaultException(new InvalidProperty(), $"Unknown token '{token}'");

    private ManagedObjectReference CreateFilter(ManagedObject collector, PropertyFilterSpec spec, string session)
    {
        _inventory.Retrieve(spec);
        var filter = _inventory.Add("PropertyFilter");
        _inventory.Filters[filter.Id] = new PropertyFilter(filter, session + "/" + collector.Id, spec);
        return filter.Reference;
    }

    private object? Destroy(ManagedObject managedObject)
    {
        _inventory.Filters.Remove(managedObject.Id);
        _inventory.Remove(managedObject);
        return null;
    }

    /// <summary>
    /// The view's "view" property lists, when read, the objects of the given types below the
    /// container (only its children when not recursive).
    /// </summary>
    private ManagedObjectReference CreateContainerView(ManagedObject container, string[] types, bool recursive)
    {
        var view = _inventory.Add("ContainerView");
        view["view"] = new Func<object?>(() => Below(container, recursive)
            .Where(found => types.Any(type => VCenterInventory.IsA(found.Type, type)))
            .Select(found => found.Reference).ToArray());
        return view.Reference;
    }

    private IEnumerable<ManagedObject> Below(ManagedObject container, bool recursive)
    {
        foreach (var child in new[] { "childEntity", "vmFolder", "hostFolder", "datastoreFolder", "networkFolder", "host", "resourcePool" }
                     .SelectMany(property => VCenterInventory.References(container[property])).Select(_inventory.Get))
        {
            yield return child;
            foreach (var descendant in recursive ? Below(child, true) : Enumerable.Empty<ManagedObject>())
            {
                yield return descendant;
            }
        }
    }

    private async Task<UpdateSet?> WaitForUpdates(ManagedObjectReference collector, string version, WaitOptions? options, string session)
    {
        // When maxWaitSeconds is unset, the wait ends after 60 seconds with a null answer. vCenter
        // blocks until there is an update.
        var waitUntil = DateTime.UtcNow + TimeSpan.FromSeconds(options?.maxWaitSecondsSpecified == true ? options.maxWaitSeconds : 60);
        while (true)
        {
            lock (_lock)
            {
                var updates = _inventory.CollectUpdates(session + "/" + _inventory.Get(collector).Id, version,
                    value => Serialize(new DynamicProperty { val = value }, typeof(DynamicProperty), Vim + "val").ToString());
                if (updates != null || DateTime.UtcNow >= waitUntil)
                {
                    return updates;
                }
            }

            await Task.Delay(100);
        }
    }

    /// <summary>
    /// The given list replaces the whole autostart order, and spec.defaults is not read. vCenter
    /// applies the entries as changes to the settings it already has.
    /// </summary>
    private object? ReconfigureAutostart(ManagedObject manager, HostAutoStartManagerConfig spec)
    {
        ((HostAutoStartManagerConfig)manager["config"]!).powerInfo = (spec.powerInfo ?? Array.Empty<AutoStartPowerInfo>())
            .OrderBy(powerInfo => powerInfo.startOrder).ToArray();
        return null;
    }

    /// <summary>
    /// Reads the OVF descriptor's product section, memory size, disks and network cards (on the
    /// host's first network) into a spec for ImportVApp; a descriptor that is not OVF is reported
    /// in the result's errors.
    /// </summary>
    private OvfCreateImportSpecResult CreateImportSpec(string descriptor, OvfCreateImportSpecParams parameters)
    {
        XNamespace ovf = "http://schemas.dmtf.org/ovf/envelope/1";
        XNamespace rasd = "http://schemas.dmtf.org/wbem/wscim/1/cim-schema/2/CIM_ResourceAllocationSettingData";
        XDocument document;
        try
        {
            document = XDocument.Parse(descriptor);
        }
        catch (XmlException e)
        {
            return new OvfCreateImportSpecResult { error = new[] { new LocalizedMethodFault { fault = new VimFault(), localizedMessage = e.Message } } };
        }

        var product = document.Descendants(ovf + "ProductSection").FirstOrDefault();
        var items = document.Descendants(ovf + "Item").ToLookup(item => (string?)item.Element(rasd + "ResourceType"));
        var memory = items["4"].FirstOrDefault();
        return new OvfCreateImportSpecResult
        {
            importSpec = new VirtualMachineImportSpec
            {
                configSpec = new VirtualMachineConfigSpec
                {
                    name = parameters.entityName,
                    memoryMB = long.Parse((string?)memory?.Element(rasd + "VirtualQuantity") ?? "1024"),
                    memoryMBSpecified = true,
                    deviceChange = items["17"].Select(disk => Device(new VirtualDevice(), (string?)disk.Element(rasd + "ElementName")))
                        .Concat(items["10"].Select(card => Device(new VirtualVmxnet3 { addressType = "generated", backing = NetworkBacking() }, (string?)card.Element(rasd + "ElementName"))))
                        .ToArray(),
                    vAppConfig = product == null ? null : new VmConfigSpec
                    {
                        product = new[]
                        {
                            new VAppProductSpec { info = new VAppProductInfo { version = (string?)product.Element(ovf + "Version"), fullVersion = (string?)product.Element(ovf + "FullVersion") } }
                        }
                    }
                }
            }
        };
    }

    private static VirtualDeviceConfigSpec Device(VirtualDevice device, string? label)
    {
        device.deviceInfo = new Description { label = label, summary = label };
        return new VirtualDeviceConfigSpec { operation = VirtualDeviceConfigSpecOperation.add, operationSpecified = true, device = device };
    }

    private VirtualEthernetCardNetworkBackingInfo NetworkBacking() =>
        new() { deviceName = (string?)_inventory.Get(VCenterInventory.References(_host["network"]).First())["name"] };

    /// <summary>
    /// Makes the machine and a lease that is ready at once, with one disk URL on this server
    /// ("*" for the host, as the real server gives it) and the thumbprint of its certificate.
    /// </summary>
    private ManagedObjectReference ImportVApp(ManagedObject resourcePool, VirtualMachineImportSpec spec, ManagedObject folder, ManagedObject host)
    {
        var lease = _inventory.Add("HttpNfcLease");
        if (VCenterInventory.References(folder["childEntity"]).Select(_inventory.Get).Any(child => (string?)child["name"] == spec.configSpec.name))
        {
            lease["state"] = VCenterInventory.EnumValue("HttpNfcLeaseState", "error");
            lease["error"] = new LocalizedMethodFault { fault = new DuplicateName(), localizedMessage = $"The name '{spec.configSpec.name}' already exists." };
            return lease.Reference;
        }

        var virtualMachine = AddVirtualMachine(spec.configSpec.name, folder, spec.configSpec.vAppConfig, spec.configSpec.memoryMB);
        Reconfigure(virtualMachine, new VirtualMachineConfigSpec { deviceChange = spec.configSpec.deviceChange, extraConfig = spec.configSpec.extraConfig });
        lease["state"] = VCenterInventory.EnumValue("HttpNfcLeaseState", "ready");
        lease["info"] = new HttpNfcLeaseInfo
        {
            lease = lease.Reference,
            entity = virtualMachine.Reference,
            deviceUrl = new[]
            {
                new HttpNfcLeaseDeviceUrl
                {
                    key = $"/{virtualMachine.Id}/VirtualLsiLogicController0:0", importKey = "/disk-0", sslThumbprint = _thumbprint,
                    url = $"https://*:{_port}/nfc/{lease.Id}/disk-0.vmdk"
                }
            }
        };
        return lease.Reference;
    }

    private ManagedObject AddVirtualMachine(string name, ManagedObject folder, VmConfigSpec? vApp, long memoryMB)
    {
        var virtualMachine = _inventory.Add("VirtualMachine", null, name, folder);
        virtualMachine["runtime"] = new VirtualMachineRuntimeInfo { host = _host.Reference, powerState = VirtualMachinePowerState.poweredOff };
        virtualMachine["guest"] = new GuestInfo();
        virtualMachine["resourcePool"] = _resourcePool.Reference;
        virtualMachine["config"] = new VirtualMachineConfigInfo
        {
            name = name,
            uuid = Guid.NewGuid().ToString(),
            hardware = new VirtualHardware { memoryMB = (int)memoryMB, device = Array.Empty<VirtualDevice>() },
            extraConfig = Array.Empty<OptionValue>(),
            vAppConfig = new VmConfigInfo { product = vApp?.product?.Select(product => product.info).ToArray() }
        };
        foreach (var (owner, property) in new[] { (folder, "childEntity"), (_host, "vm"), (_resourcePool, "vm") })
        {
            owner[property] = VCenterInventory.References(owner[property]).Append(virtualMachine.Reference).ToArray();
        }

        return virtualMachine;
    }

    private object? SetProperty(ManagedObject managedObject, string name, object? value)
    {
        managedObject[name] = value;
        return null;
    }

    private object? AbortLease(ManagedObject lease)
    {
        lease["state"] = VCenterInventory.EnumValue("HttpNfcLeaseState", "error");
        if (lease["info"] is HttpNfcLeaseInfo info)
        {
            DestroyVirtualMachine(_inventory.Get(info.entity), checkPowerState: false);
        }

        return null;
    }

    /// <summary>
    /// Runs the work as a task that ends at once: success with the work's result, or error with
    /// its fault.
    /// </summary>
    private ManagedObjectReference RunTask(string name, Func<object?> work)
    {
        var task = _inventory.Add("Task");
        var info = new TaskInfo { name = name, cancelable = false, progress = 100, progressSpecified = true };
        try
        {
            info.result = work();
            info.state = TaskInfoState.success;
        }
        catch (VimFaultException fault)
        {
            info.state = TaskInfoState.error;
            info.error = new LocalizedMethodFault { fault = fault.Fault, localizedMessage = fault.Message };
        }

        task["info"] = info;
        return task.Reference;
    }

    /// <summary>
    /// Memory, devices (an added card gets a key, a generated MAC when asked, and the network its
    /// backing names) and extra configuration entries.
    /// </summary>
    private object? Reconfigure(ManagedObject virtualMachine, VirtualMachineConfigSpec spec)
    {
        var config = (VirtualMachineConfigInfo)virtualMachine["config"]!;
        if (spec.memoryMBSpecified)
        {
            config.hardware.memoryMB = (int)spec.memoryMB;
        }

        var devices = config.hardware.device.ToList();
        foreach (var change in spec.deviceChange ?? Array.Empty<VirtualDeviceConfigSpec>())
        {
            if (change.operation == VirtualDeviceConfigSpecOperation.remove)
            {
                if (devices.RemoveAll(device => device.key == change.device.key) == 0)
                {
                    throw new VimFaultException(new VmConfigFault(), $"The device {change.device.key} does not exist.");
                }

                continue;
            }

            var added = change.device;
            // Every added device takes the next key from 4000 up, whatever its kind. vCenter gives
            // disks and network cards keys from different ranges.
            added.key = Math.Max(4000, devices.Select(device => device.key).DefaultIfEmpty(0).Max() + 1);
            if (added is VirtualEthernetCard card)
            {
                card.macAddress = card.addressType == "manual" ? card.macAddress : $"00:50:56:{Random.Shared.Next(0, 0x3f):x2}:{Random.Shared.Next(256):x2}:{Random.Shared.Next(256):x2}";
                if (card.backing is VirtualEthernetCardNetworkBackingInfo backing)
                {
                    backing.network = _inventory.OfType("Network").FirstOrDefault(network => (string?)network["name"] == backing.deviceName)?.Reference
                                      ?? throw new VimFaultException(new VmConfigFault(), $"The network '{backing.deviceName}' does not exist.");
                }
            }

            devices.Add(added);
        }

        config.hardware.device = devices.ToArray();
        config.extraConfig = (spec.extraConfig ?? Array.Empty<OptionValue>())
            .Concat(config.extraConfig.Where(option => spec.extraConfig?.All(changed => changed.key != option.key) != false)).ToArray();
        return null;
    }

    /// <summary>
    /// A powered-on machine reports its addresses: the fixed ones it was customized with, or the
    /// stand-in's guest address.
    /// </summary>
    private object? SetPowerState(ManagedObject virtualMachine, VirtualMachinePowerState state)
    {
        var runtime = (VirtualMachineRuntimeInfo)virtualMachine["runtime"]!;
        if (runtime.powerState == state || (state == VirtualMachinePowerState.suspended && runtime.powerState != VirtualMachinePowerState.poweredOn))
        {
            throw new VimFaultException(new InvalidPowerState(), $"The attempted operation cannot be performed in the current state ({runtime.powerState}).");
        }

        runtime.powerState = state;
        // The addresses appear as soon as the power state changes. vCenter fills guest.net from
        // VMware Tools running in the guest, so it stays empty until the guest has booted and
        // Tools report.
        virtualMachine["guest"] = new GuestInfo
        {
            net = state != VirtualMachinePowerState.poweredOn ? null : new[]
            {
                new GuestNicInfo { ipAddress = new[] { _guestAddresses.GetValueOrDefault(virtualMachine.Id, _guestIp) } }
            }
        };
        return null;
    }

    private object? Customize(ManagedObject virtualMachine, CustomizationSpec spec)
    {
        if (((VirtualMachineRuntimeInfo)virtualMachine["runtime"]!).powerState != VirtualMachinePowerState.poweredOff)
        {
            throw new VimFaultException(new InvalidPowerState(), "The virtual machine must be powered off to be customized.");
        }

        // Only the first fixed address found among the adapter mappings is kept, and it is
        // reported from the next power-on. The rest of the spec is ignored, while vCenter applies
        // the whole customization inside the guest when it next boots.
        var fixedAddress = spec.nicSettingMap?.Select(mapping => mapping.adapter?.ip).OfType<CustomizationFixedIp>().FirstOrDefault()?.ipAddress;
        if (fixedAddress != null)
        {
            _guestAddresses[virtualMachine.Id] = fixedAddress;
        }

        return null;
    }

    private object? DestroyVirtualMachine(ManagedObject virtualMachine, bool checkPowerState = true)
    {
        if (checkPowerState && ((VirtualMachineRuntimeInfo)virtualMachine["runtime"]!).powerState != VirtualMachinePowerState.poweredOff)
        {
            throw new VimFaultException(new InvalidPowerState(), "The virtual machine must be powered off to be destroyed.");
        }

        foreach (var owner in _inventory.OfType("ManagedEntity"))
        {
            foreach (var property in new[] { "childEntity", "vm" }.Where(property => owner.Properties.ContainsKey(property)))
            {
                owner[property] = VCenterInventory.References(owner[property]).Where(reference => reference.Value != virtualMachine.Id).ToArray();
            }
        }

        _inventory.Remove(virtualMachine);
        return null;
    }

    private static XElement Answer(string operation, object? value)
    {
        var answer = new XElement(Vim + (operation + "Response"));
        foreach (var item in value is Array array ? array.Cast<object>() : value == null ? Enumerable.Empty<object>() : new[] { value })
        {
            answer.Add(item is DateTime time
                ? new XElement(Vim + "returnval", XmlConvert.ToString(time, XmlDateTimeSerializationMode.Utc))
                : Serialize(item, item.GetType(), Vim + "returnval"));
        }

        return answer;
    }

    private static XElement Serialize(object value, Type type, XName name)
    {
        var document = new XDocument();
        using (var writer = document.CreateWriter())
        {
            Serializer(type, name).Serialize(writer, value);
        }

        return document.Root!;
    }

    private static XmlSerializer Serializer(Type type, XName name) => Serializers.GetOrAdd((type, name.LocalName),
        key => new XmlSerializer(key.Item1, null, KnownTypes, new XmlRootAttribute(key.Item2) { Namespace = Vim.NamespaceName }, Vim.NamespaceName));

    private static T? Arg<T>(XElement operation, string name) where T : class => Args<T>(operation, name).FirstOrDefault();

    private static T[] Args<T>(XElement operation, string name) => operation.Elements(Vim + name)
        .Select(element => typeof(T) == typeof(string) ? (T)(object)element.Value : (T)Serializer(typeof(T), Vim + name).Deserialize(element.CreateReader())!)
        .ToArray();

    private static string Text(XElement operation, string name) => (string?)operation.Element(Vim + name) ?? string.Empty;
}
