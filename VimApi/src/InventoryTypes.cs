// Data types of the vim25 SOAP API (namespace urn:vim25) read as properties of hosts, resource pools,
// datastores, networks, virtual machines and tasks, with only the members the project uses.
#nullable disable
namespace VimApi
{
    using System.Xml.Serialization;

    /// <summary>
    /// Members are written and read by name as the element text, so renaming one changes the wire
    /// value, and a value the enum lacks makes XmlSerializer throw while reading the reply.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public enum HostSystemConnectionState
    {
        connected,
        notResponding,
        disconnected
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum HostSystemPowerState
    {
        poweredOn,
        poweredOff,
        standBy,
        unknown
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostRuntimeInfo : DynamicData
    {
        /// <summary>
        /// None of these three fields has a Specified companion, so a missing element leaves the
        /// default: connected for connectionState and poweredOn for powerState, as the first
        /// members of their enums, and false for inMaintenanceMode.
        /// </summary>
        public HostSystemConnectionState connectionState;
        public HostSystemPowerState powerState;
        public bool inMaintenanceMode;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostListSummary : DynamicData
    {
        /// <summary>
        /// Either part stays null when the server sends no element for it, so check both before
        /// reading memory figures.
        /// </summary>
        public HostHardwareSummary hardware;
        public HostListSummaryQuickStats quickStats;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostHardwareSummary : DynamicData
    {
        /// <summary>
        /// This is in bytes, unlike overallMemoryUsage, which is in megabytes. For example,
        /// 68719476736 bytes is 65536 MB, so convert one side before comparing.
        /// </summary>
        public long memorySize;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostListSummaryQuickStats : DynamicData
    {
        public int overallMemoryUsage;
        /// <summary>
        /// XmlSerializer sets this true only when overallMemoryUsage arrives. When it is false, the
        /// zero in overallMemoryUsage means no value was reported, not an idle host.
        /// </summary>
        [XmlIgnore] public bool overallMemoryUsageSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostCpuInfo : DynamicData
    {
        public short numCpuPackages;
        public short numCpuCores;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostConfigManager : DynamicData
    {
        /// <summary>
        /// This is the reference to pass as _this to ReconfigureAutostartAsync.
        /// </summary>
        public ManagedObjectReference autoStartManager;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ResourcePoolRuntimeInfo : DynamicData
    {
        public ResourcePoolResourceUsage memory;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ResourcePoolResourceUsage : DynamicData
    {
        /// <summary>
        /// This is in bytes for memory, the same unit as the host's memorySize.
        /// </summary>
        public long unreservedForVm;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DatastoreSummary : DynamicData
    {
        public string name;
        /// <summary>
        /// This is in bytes.
        /// </summary>
        public long freeSpace;
        public bool accessible;
    }

    [XmlInclude(typeof(OpaqueNetworkSummary))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class NetworkSummary : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class OpaqueNetworkSummary : NetworkSummary
    {
        /// <summary>
        /// These are set only on the OpaqueNetworkSummary subtype. The XmlInclude on NetworkSummary
        /// lets the serializer build that subtype from an xsi:type in the reply, so callers test
        /// the runtime type to reach these fields.
        /// </summary>
        public string opaqueNetworkId;
        public string opaqueNetworkType;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DVPortgroupConfigInfo : DynamicData
    {
        /// <summary>
        /// This is the switch reference to pass as dvs to QueryDvsConfigTargetAsync.
        /// </summary>
        public ManagedObjectReference distributedVirtualSwitch;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DVSManagerDvsConfigTarget : DynamicData
    {
        /// <summary>
        /// Entries repeat without a wrapper element. A reply with no entries can leave the array
        /// null, so callers treat null as an empty list.
        /// </summary>
        [XmlElement("distributedVirtualPortgroup")] public DistributedVirtualPortgroupInfo[] distributedVirtualPortgroup;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DistributedVirtualPortgroupInfo : DynamicData
    {
        public string portgroupKey;
        public string portgroupType;
    }

    /// <summary>
    /// The first member, poweredOff, is also the value that a missing powerState element leaves in
    /// VirtualMachineRuntimeInfo.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public enum VirtualMachinePowerState
    {
        poweredOff,
        poweredOn,
        suspended
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualMachineRuntimeInfo : DynamicData
    {
        /// <summary>
        /// Compare this with other host references by both type and Value, because those two fields
        /// are the whole identity.
        /// </summary>
        public ManagedObjectReference host;
        public VirtualMachinePowerState powerState;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class GuestInfo : DynamicData
    {
        /// <summary>
        /// Guest data may list no NICs, and each NIC may list no addresses, so both this array and
        /// GuestNicInfo.ipAddress can be null.
        /// </summary>
        [XmlElement("net")] public GuestNicInfo[] net;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class GuestNicInfo : DynamicData
    {
        [XmlElement("ipAddress")] public string[] ipAddress;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualMachineConfigInfo : DynamicData
    {
        public string name;
        public string uuid;
        public VirtualHardware hardware;
        /// <summary>
        /// Each entry's value is typed object and is built as whatever xsi:type the reply names.
        /// </summary>
        [XmlElement("extraConfig")] public OptionValue[] extraConfig;
        public VmConfigInfo vAppConfig;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualHardware : DynamicData
    {
        /// <summary>
        /// This is in megabytes, unlike the byte counts of host and pool memory.
        /// </summary>
        public int memoryMB;
        [XmlElement("device")] public VirtualDevice[] device;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VmConfigInfo : DynamicData
    {
        [XmlElement("product")] public VAppProductInfo[] product;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VAppProductInfo : DynamicData
    {
        public string version;
        public string fullVersion;
    }

    /// <summary>
    /// The properties of an HttpNfcLease object that callers name: state, info and error.
    /// </summary>
    public partial class HttpNfcLease
    {
        /// <summary>
        /// This is typed object rather than an enum, so the caller type-tests it or compares its
        /// text form.
        /// </summary>
        public object state;
        public HttpNfcLeaseInfo info;
        public LocalizedMethodFault error;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HttpNfcLeaseInfo : DynamicData
    {
        public ManagedObjectReference lease;
        public ManagedObjectReference entity;
        /// <summary>
        /// Each entry's url is where one disk is uploaded, importKey ties the entry to an item of
        /// the import spec, and sslThumbprint is the certificate hash to check on that upload.
        /// </summary>
        [XmlElement("deviceUrl")] public HttpNfcLeaseDeviceUrl[] deviceUrl;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HttpNfcLeaseDeviceUrl : DynamicData
    {
        public string key;
        public string importKey;
        public string url;
        public string sslThumbprint;
    }
}
