// Data types of the vim25 SOAP API (namespace urn:vim25) for the service instance, the session and
// the property collector, written as XmlSerializer types with only the members the project uses.
// An optional value-type element has a "Specified" companion: it is sent only when that is true.
#nullable disable
namespace VimApi
{
    using System.Xml;
    using System.Xml.Serialization;

    // XmlInclude tells XmlSerializer each subtype that may appear where DynamicData or object is
    // declared, such as DynamicProperty.val or TaskInfo.result. An xsi:type that is not reachable
    // from this list, or from the includes on NetworkSummary and SelectionSpec, makes reading
    // throw.
    [XmlInclude(typeof(ServiceContent))]
    [XmlInclude(typeof(AboutInfo))]
    [XmlInclude(typeof(UserSession))]
    [XmlInclude(typeof(PropertyFilterSpec))]
    [XmlInclude(typeof(PropertySpec))]
    [XmlInclude(typeof(ObjectSpec))]
    [XmlInclude(typeof(SelectionSpec))]
    [XmlInclude(typeof(RetrieveOptions))]
    [XmlInclude(typeof(RetrieveResult))]
    [XmlInclude(typeof(ObjectContent))]
    [XmlInclude(typeof(MissingProperty))]
    [XmlInclude(typeof(UpdateSet))]
    [XmlInclude(typeof(PropertyFilterUpdate))]
    [XmlInclude(typeof(ObjectUpdate))]
    [XmlInclude(typeof(PropertyChange))]
    [XmlInclude(typeof(WaitOptions))]
    [XmlInclude(typeof(LocalizedMethodFault))]
    [XmlInclude(typeof(KeyValue))]
    [XmlInclude(typeof(OptionValue))]
    [XmlInclude(typeof(Description))]
    [XmlInclude(typeof(AuthorizationRole))]
    [XmlInclude(typeof(Tag))]
    [XmlInclude(typeof(TaskInfo))]
    [XmlInclude(typeof(HostRuntimeInfo))]
    [XmlInclude(typeof(HostListSummary))]
    [XmlInclude(typeof(HostHardwareSummary))]
    [XmlInclude(typeof(HostListSummaryQuickStats))]
    [XmlInclude(typeof(HostCpuInfo))]
    [XmlInclude(typeof(HostConfigManager))]
    [XmlInclude(typeof(ResourcePoolRuntimeInfo))]
    [XmlInclude(typeof(ResourcePoolResourceUsage))]
    [XmlInclude(typeof(DatastoreSummary))]
    [XmlInclude(typeof(NetworkSummary))]
    [XmlInclude(typeof(DVPortgroupConfigInfo))]
    [XmlInclude(typeof(DVSManagerDvsConfigTarget))]
    [XmlInclude(typeof(DistributedVirtualPortgroupInfo))]
    [XmlInclude(typeof(VirtualMachineRuntimeInfo))]
    [XmlInclude(typeof(GuestInfo))]
    [XmlInclude(typeof(GuestNicInfo))]
    [XmlInclude(typeof(VirtualMachineConfigInfo))]
    [XmlInclude(typeof(VirtualHardware))]
    [XmlInclude(typeof(VmConfigInfo))]
    [XmlInclude(typeof(VmConfigSpec))]
    [XmlInclude(typeof(VAppProductInfo))]
    [XmlInclude(typeof(ArrayUpdateSpec))]
    [XmlInclude(typeof(VirtualDevice))]
    [XmlInclude(typeof(VirtualDeviceBackingInfo))]
    [XmlInclude(typeof(VirtualDeviceConnectInfo))]
    [XmlInclude(typeof(DistributedVirtualSwitchPortConnection))]
    [XmlInclude(typeof(VirtualDeviceConfigSpec))]
    [XmlInclude(typeof(VirtualMachineConfigSpec))]
    [XmlInclude(typeof(HostAutoStartManagerConfig))]
    [XmlInclude(typeof(AutoStartPowerInfo))]
    [XmlInclude(typeof(ComputeResourceConfigSpec))]
    [XmlInclude(typeof(ClusterDrsVmConfigInfo))]
    [XmlInclude(typeof(ClusterDasVmConfigInfo))]
    [XmlInclude(typeof(ClusterDasVmSettings))]
    [XmlInclude(typeof(CustomizationSpec))]
    [XmlInclude(typeof(CustomizationIdentitySettings))]
    [XmlInclude(typeof(CustomizationName))]
    [XmlInclude(typeof(CustomizationGlobalIPSettings))]
    [XmlInclude(typeof(CustomizationAdapterMapping))]
    [XmlInclude(typeof(CustomizationIPSettings))]
    [XmlInclude(typeof(CustomizationIpGenerator))]
    [XmlInclude(typeof(OvfManagerCommonParams))]
    [XmlInclude(typeof(OvfCreateImportSpecResult))]
    [XmlInclude(typeof(ImportSpec))]
    [XmlInclude(typeof(HttpNfcLeaseInfo))]
    [XmlInclude(typeof(HttpNfcLeaseDeviceUrl))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class DynamicData
    {
    }

    /// <summary>
    /// A reference to a server-side object: its type in the attribute and its id as the text.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public partial class ManagedObjectReference
    {
        /// <summary>
        /// The managed object type is carried in the type attribute.
        /// </summary>
        [XmlAttribute] public string type;
        /// <summary>
        /// The object id is the element text, and together with type it identifies the object.
        /// </summary>
        [XmlText] public string Value;

        /// <summary>
        /// This joins type and id with a colon. For example, type VirtualMachine with Value vm-42
        /// gives VirtualMachine:vm-42, and a null type gives :vm-42.
        /// </summary>
        public override string ToString() => $"{type}:{Value}";
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ServiceContent : DynamicData
    {
        /// <summary>
        /// These references come back from RetrieveServiceContentAsync, and each serves as _this
        /// for the matching client calls. For example, propertyCollector is used for
        /// RetrievePropertiesExAsync and sessionManager for LoginAsync.
        /// </summary>
        public ManagedObjectReference rootFolder;
        public ManagedObjectReference propertyCollector;
        public ManagedObjectReference viewManager;
        public AboutInfo about;
        public ManagedObjectReference sessionManager;
        public ManagedObjectReference authorizationManager;
        public ManagedObjectReference fileManager;
        public ManagedObjectReference ovfManager;
        public ManagedObjectReference dvSwitchManager;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class AboutInfo : DynamicData
    {
        public string fullName;
        public string version;
        public string osType;
        public string apiType;
        public string apiVersion;
        public string instanceUuid;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class UserSession : DynamicData
    {
        public string key;
        public string userName;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class PropertyFilterSpec : DynamicData
    {
        /// <summary>
        /// Both lists repeat without wrapper elements. propSet says which properties to read, and
        /// objectSet says where to start and how to traverse.
        /// </summary>
        [XmlElement("propSet")] public PropertySpec[] propSet;
        [XmlElement("objectSet")] public ObjectSpec[] objectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class PropertySpec : DynamicData
    {
        /// <summary>
        /// This is the managed object type that pathSet applies to.
        /// </summary>
        public string type;
        /// <summary>
        /// This is sent only when allSpecified is true. With all set to true, the server returns
        /// every property of the type and pathSet is not needed.
        /// </summary>
        public bool all;
        [XmlIgnore] public bool allSpecified;
        /// <summary>
        /// These are property paths such as runtime.powerState, each sent as its own pathSet
        /// element.
        /// </summary>
        [XmlElement("pathSet")] public string[] pathSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ObjectSpec : DynamicData
    {
        public ManagedObjectReference obj;
        /// <summary>
        /// This is sent only with skipSpecified true. Setting skip true leaves the start object out
        /// of the results while still traversing from it.
        /// </summary>
        public bool skip;
        [XmlIgnore] public bool skipSpecified;
        /// <summary>
        /// Each entry is either a TraversalSpec or a bare SelectionSpec that refers to one by name.
        /// </summary>
        [XmlElement("selectSet")] public SelectionSpec[] selectSet;
    }

    [XmlInclude(typeof(TraversalSpec))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class SelectionSpec : DynamicData
    {
        /// <summary>
        /// A bare SelectionSpec carries only this name and points to the TraversalSpec with the
        /// same name, which lets specs refer back to each other for recursive walks.
        /// </summary>
        public string name;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class TraversalSpec : SelectionSpec
    {
        /// <summary>
        /// type is the object type this step applies to, and path is the property holding the
        /// references to follow. For example, type Folder with path childEntity follows a folder's
        /// children.
        /// </summary>
        public string type;
        public string path;
        /// <summary>
        /// This follows the same Specified rule as ObjectSpec.skip. With skip sent as true, the
        /// objects reached here are traversed but not returned.
        /// </summary>
        public bool skip;
        [XmlIgnore] public bool skipSpecified;
        /// <summary>
        /// These are further steps applied to the objects this one reaches.
        /// </summary>
        [XmlElement("selectSet")] public SelectionSpec[] selectSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class RetrieveOptions : DynamicData
    {
        /// <summary>
        /// This is sent only with maxObjectsSpecified true. It caps the objects per batch, and the
        /// rest arrive through a token.
        /// </summary>
        public int maxObjects;
        [XmlIgnore] public bool maxObjectsSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class RetrieveResult : DynamicData
    {
        /// <summary>
        /// Pass this to ContinueRetrievePropertiesExAsync to get the next batch.
        /// </summary>
        public string token;
        [XmlElement("objects")] public ObjectContent[] objects;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ObjectContent : DynamicData
    {
        public ManagedObjectReference obj;
        /// <summary>
        /// These are the returned properties, each a name and a value whose runtime type comes from
        /// xsi:type.
        /// </summary>
        [XmlElement("propSet")] public DynamicProperty[] propSet;
        /// <summary>
        /// These are requested paths the server could not read, each reported with its fault
        /// instead of a value.
        /// </summary>
        [XmlElement("missingSet")] public MissingProperty[] missingSet;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DynamicProperty
    {
        public string name;
        /// <summary>
        /// This is typed object, so a scalar or one of the DynamicData subtypes included above
        /// arrives as that type, and callers type-test it.
        /// </summary>
        public object val;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class MissingProperty : DynamicData
    {
        public string path;
        public LocalizedMethodFault fault;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class UpdateSet : DynamicData
    {
        /// <summary>
        /// Pass this back as version to the next WaitForUpdatesExAsync call to receive only later
        /// changes.
        /// </summary>
        public string version;
        [XmlElement("filterSet")] public PropertyFilterUpdate[] filterSet;
        /// <summary>
        /// This is read together with truncatedSpecified. True means more changes remain than this
        /// set holds, so wait again with the new version.
        /// </summary>
        public bool truncated;
        [XmlIgnore] public bool truncatedSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class PropertyFilterUpdate : DynamicData
    {
        public ManagedObjectReference filter;
        [XmlElement("objectSet")] public ObjectUpdate[] objectSet;
    }

    /// <summary>
    /// The names are the wire values. enter and leave mark objects joining or leaving the filter's
    /// results, and modify marks a change to an object already in them.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public enum ObjectUpdateKind
    {
        modify,
        enter,
        leave
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ObjectUpdate : DynamicData
    {
        /// <summary>
        /// This has no Specified companion, so a missing kind element reads as modify, the first
        /// member.
        /// </summary>
        public ObjectUpdateKind kind;
        public ManagedObjectReference obj;
        [XmlElement("changeSet")] public PropertyChange[] changeSet;
        [XmlElement("missingSet")] public MissingProperty[] missingSet;
    }

    /// <summary>
    /// The names are the wire values, and op says how val applies to the named property.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public enum PropertyChangeOp
    {
        add,
        remove,
        assign,
        indirectRemove
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class PropertyChange : DynamicData
    {
        public string name;
        public PropertyChangeOp op;
        /// <summary>
        /// This is typed object, resolved through xsi:type like DynamicProperty.val.
        /// </summary>
        public object val;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class WaitOptions : DynamicData
    {
        /// <summary>
        /// This is sent only with maxWaitSecondsSpecified true. Otherwise WaitForUpdatesExAsync
        /// waits without this limit.
        /// </summary>
        public int maxWaitSeconds;
        [XmlIgnore] public bool maxWaitSecondsSpecified;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class LocalizedMethodFault : DynamicData
    {
        /// <summary>
        /// fault names the kind of failure, and localizedMessage holds its readable text.
        /// </summary>
        public MethodFault fault;
        public string localizedMessage;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class KeyValue : DynamicData
    {
        public string key;
        public string value;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class OptionValue : DynamicData
    {
        public string key;
        /// <summary>
        /// This is typed object, so the option's value type comes from xsi:type.
        /// </summary>
        public object value;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class Description : DynamicData
    {
        public string label;
        public string summary;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class AuthorizationRole : DynamicData
    {
        public int roleId;
        public string name;
        /// <summary>
        /// These are privilege ids, each sent as a repeated privilege element.
        /// </summary>
        [XmlElement("privilege")] public string[] privilege;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class Tag : DynamicData
    {
        public string key;
    }

    /// <summary>
    /// A missing state element reads as queued, the first member. Only success and error are final
    /// states.
    /// </summary>
    [XmlType(Namespace = "urn:vim25")]
    public enum TaskInfoState
    {
        queued,
        running,
        success,
        error
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class TaskInfo : DynamicData
    {
        public string name;
        public TaskInfoState state;
        public bool cancelable;
        /// <summary>
        /// This is set when state is error.
        /// </summary>
        public LocalizedMethodFault error;
        /// <summary>
        /// This is typed object, resolved through xsi:type, and is filled on success for tasks that
        /// produce a value.
        /// </summary>
        public object result;
        /// <summary>
        /// Check progressSpecified first, because a task that reports no progress leaves progress
        /// at zero with progressSpecified false.
        /// </summary>
        public int progress;
        [XmlIgnore] public bool progressSpecified;
    }
}
