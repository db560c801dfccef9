// Data types of the vim25 SOAP API (namespace urn:vim25) that the project sends to change objects:
// virtual machine and device specs, autostart, cluster rules, guest customization and OVF import,
// with only the members the project uses.
#nullable disable
namespace VimApi
{
    using System.Xml.Serialization;

    [XmlInclude(typeof(VAppProductSpec))]
    [XmlInclude(typeof(ClusterDrsVmConfigSpec))]
    [XmlInclude(typeof(ClusterDasVmConfigSpec))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class ArrayUpdateSpec : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VmConfigSpec : DynamicData
    {
        /// <summary>
        /// XmlElement on an array writes each item as its own product element directly in the
        /// parent, with no wrapper; a null array writes nothing.
        /// </summary>
        [XmlElement("product")] public VAppProductSpec[] product;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VAppProductSpec : ArrayUpdateSpec
    {
        public VAppProductInfo info;
    }

    [XmlInclude(typeof(VirtualEthernetCard))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualDevice : DynamicData
    {
        /// <summary>
        /// Has no Specified flag, so it is always written, as 0 when left unset.
        /// </summary>
        public int key;
        public Description deviceInfo;
        /// <summary>
        /// Declared as the base type; a subclass instance is written with an xsi:type attribute,
        /// which XmlSerializer allows only for types reachable through the XmlInclude chain on the
        /// base.
        /// </summary>
        public VirtualDeviceBackingInfo backing;
        public VirtualDeviceConnectInfo connectable;
    }

    [XmlInclude(typeof(VirtualVmxnet))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualEthernetCard : VirtualDevice
    {
        public string addressType;
        public string macAddress;
        /// <summary>
        /// Written only while wakeOnLanEnabledSpecified is true, so setting just this field sends
        /// nothing.
        /// </summary>
        public bool wakeOnLanEnabled;
        /// <summary>
        /// XmlSerializer pairs a bool field named xSpecified with field x by name; XmlIgnore keeps
        /// the flag itself out of the XML.
        /// </summary>
        [XmlIgnore] public bool wakeOnLanEnabledSpecified;
    }

    [XmlInclude(typeof(VirtualVmxnet3))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualVmxnet : VirtualEthernetCard
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualVmxnet3 : VirtualVmxnet
    {
    }

    [XmlInclude(typeof(VirtualDeviceDeviceBackingInfo))]
    [XmlInclude(typeof(VirtualEthernetCardDistributedVirtualPortBackingInfo))]
    [XmlInclude(typeof(VirtualEthernetCardOpaqueNetworkBackingInfo))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualDeviceBackingInfo : DynamicData
    {
    }

    [XmlInclude(typeof(VirtualEthernetCardNetworkBackingInfo))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualDeviceDeviceBackingInfo : VirtualDeviceBackingInfo
    {
        public string deviceName;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualEthernetCardNetworkBackingInfo : VirtualDeviceDeviceBackingInfo
    {
        /// <summary>
        /// A null reference field is left out of the XML.
        /// </summary>
        public ManagedObjectReference network;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualEthernetCardDistributedVirtualPortBackingInfo : VirtualDeviceBackingInfo
    {
        public DistributedVirtualSwitchPortConnection port;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualEthernetCardOpaqueNetworkBackingInfo : VirtualDeviceBackingInfo
    {
        public string opaqueNetworkId;
        public string opaqueNetworkType;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DistributedVirtualSwitchPortConnection : DynamicData
    {
        public string switchUuid;
        public string portgroupKey;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualDeviceConnectInfo : DynamicData
    {
        /// <summary>
        /// These three bools have no Specified flags, so false is sent explicitly when they are
        /// left unset.
        /// </summary>
        public bool startConnected;
        public bool allowGuestControl;
        public bool connected;
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum VirtualDeviceConfigSpecOperation
    {
        /// <summary>
        /// XmlSerializer writes enum members by name, so the lower-case names are the wire values;
        /// add is also the default value 0.
        /// </summary>
        add,
        remove,
        edit
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualDeviceConfigSpec : DynamicData
    {
        public VirtualDeviceConfigSpecOperation operation;
        /// <summary>
        /// Unless this is true, the operation element is omitted, whatever operation holds.
        /// </summary>
        [XmlIgnore] public bool operationSpecified;
        public VirtualDevice device;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualMachineConfigSpec : DynamicData
    {
        /// <summary>
        /// XmlSerializer writes fields in declaration order, base class first, so moving a field
        /// changes the order of the elements sent.
        /// </summary>
        public string name;
        public long memoryMB;
        /// <summary>
        /// memoryMB is written only when this is true; otherwise its 0 default is never sent.
        /// </summary>
        [XmlIgnore] public bool memoryMBSpecified;
        /// <summary>
        /// Each change is its own deviceChange element; the same holds for extraConfig below.
        /// </summary>
        [XmlElement("deviceChange")] public VirtualDeviceConfigSpec[] deviceChange;
        [XmlElement("extraConfig")] public OptionValue[] extraConfig;
        public VmConfigSpec vAppConfig;
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum AutoStartWaitHeartbeatSetting
    {
        /// <summary>
        /// The names are the wire values; the default value 0 is yes.
        /// </summary>
        yes,
        no,
        systemDefault
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HostAutoStartManagerConfig : DynamicData
    {
        [XmlElement("powerInfo")] public AutoStartPowerInfo[] powerInfo;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class AutoStartPowerInfo : DynamicData
    {
        /// <summary>
        /// The ints and waitForHeartbeat have no Specified flags, so every one of them is written;
        /// an entry left unset sends 0 for the order and delays and yes for waitForHeartbeat.
        /// </summary>
        public ManagedObjectReference key;
        public int startOrder;
        public int startDelay;
        public AutoStartWaitHeartbeatSetting waitForHeartbeat;
        /// <summary>
        /// Strings are sent as given and left out when null; the same holds for stopAction.
        /// </summary>
        public string startAction;
        public int stopDelay;
        public string stopAction;
    }

    [XmlInclude(typeof(ClusterConfigSpecEx))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class ComputeResourceConfigSpec : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ClusterConfigSpecEx : ComputeResourceConfigSpec
    {
        /// <summary>
        /// Both arrays become repeated elements; their spec types are also included on
        /// ArrayUpdateSpec for xsi:type use.
        /// </summary>
        [XmlElement("dasVmConfigSpec")] public ClusterDasVmConfigSpec[] dasVmConfigSpec;
        [XmlElement("drsVmConfigSpec")] public ClusterDrsVmConfigSpec[] drsVmConfigSpec;
    }

    [XmlType(Namespace = "urn:vim25")]
    public enum DrsBehavior
    {
        /// <summary>
        /// Names are the wire values; manual is the default 0, sent only when behaviorSpecified is
        /// true.
        /// </summary>
        manual,
        partiallyAutomated,
        fullyAutomated
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ClusterDrsVmConfigSpec : ArrayUpdateSpec
    {
        public ClusterDrsVmConfigInfo info;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ClusterDrsVmConfigInfo : DynamicData
    {
        public ManagedObjectReference key;
        /// <summary>
        /// Sent only when enabledSpecified is true.
        /// </summary>
        public bool enabled;
        [XmlIgnore] public bool enabledSpecified;
        public DrsBehavior behavior;
        [XmlIgnore] public bool behaviorSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ClusterDasVmConfigSpec : ArrayUpdateSpec
    {
        public ClusterDasVmConfigInfo info;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ClusterDasVmConfigInfo : DynamicData
    {
        public ManagedObjectReference key;
        public ClusterDasVmSettings dasSettings;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ClusterDasVmSettings : DynamicData
    {
        /// <summary>
        /// Sent as the strings given, with no check of allowed values here.
        /// </summary>
        public string restartPriority;
        public string isolationResponse;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationSpec : DynamicData
    {
        /// <summary>
        /// Base-typed; CustomizationLinuxPrep is the included subclass and is written with its
        /// xsi:type.
        /// </summary>
        public CustomizationIdentitySettings identity;
        public CustomizationGlobalIPSettings globalIPSettings;
        [XmlElement("nicSettingMap")] public CustomizationAdapterMapping[] nicSettingMap;
    }

    [XmlInclude(typeof(CustomizationLinuxPrep))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationIdentitySettings : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationLinuxPrep : CustomizationIdentitySettings
    {
        /// <summary>
        /// The included subclass has no fields, so it goes out as an element carrying just its
        /// xsi:type.
        /// </summary>
        public CustomizationName hostName;
        public string domain;
    }

    [XmlInclude(typeof(CustomizationVirtualMachineName))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationName : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationVirtualMachineName : CustomizationName
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationGlobalIPSettings : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationAdapterMapping : DynamicData
    {
        public CustomizationIPSettings adapter;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationIPSettings : DynamicData
    {
        /// <summary>
        /// The subclass, DHCP or fixed, is chosen by the instance assigned and written as xsi:type.
        /// </summary>
        public CustomizationIpGenerator ip;
        public string subnetMask;
        /// <summary>
        /// Each gateway and each DNS server is its own repeated element; null arrays are left out.
        /// </summary>
        [XmlElement("gateway")] public string[] gateway;
        [XmlElement("dnsServerList")] public string[] dnsServerList;
    }

    [XmlInclude(typeof(CustomizationDhcpIpGenerator))]
    [XmlInclude(typeof(CustomizationFixedIp))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationIpGenerator : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationDhcpIpGenerator : CustomizationIpGenerator
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationFixedIp : CustomizationIpGenerator
    {
        public string ipAddress;
    }

    [XmlInclude(typeof(OvfCreateImportSpecParams))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class OvfManagerCommonParams : DynamicData
    {
        /// <summary>
        /// Strings are omitted when null.
        /// </summary>
        public string locale;
        public string deploymentOption;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class OvfCreateImportSpecParams : OvfManagerCommonParams
    {
        public string entityName;
        public ManagedObjectReference hostSystem;
        /// <summary>
        /// Each mapping is a repeated propertyMapping element.
        /// </summary>
        [XmlElement("propertyMapping")] public KeyValue[] propertyMapping;
        public string diskProvisioning;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class OvfCreateImportSpecResult : DynamicData
    {
        /// <summary>
        /// Read back as the base type; a VirtualMachineImportSpec in the response comes through by
        /// the XmlInclude on ImportSpec.
        /// </summary>
        public ImportSpec importSpec;
        /// <summary>
        /// Each error is a repeated element; the array is null when the response has none.
        /// </summary>
        [XmlElement("error")] public LocalizedMethodFault[] error;
    }

    [XmlInclude(typeof(VirtualMachineImportSpec))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class ImportSpec : DynamicData
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VirtualMachineImportSpec : ImportSpec
    {
        /// <summary>
        /// Reuses VirtualMachineConfigSpec, so its Specified flags and field order apply here too.
        /// </summary>
        public VirtualMachineConfigSpec configSpec;
    }
}
