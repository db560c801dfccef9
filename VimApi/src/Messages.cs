// Messages of the vim25 SOAP API (namespace urn:vim25) for the operations whose requests carry arrays,
// as message contracts, and the request types that the service contract names as known types.
#nullable disable
namespace VimApi
{
    using System.ServiceModel;
    using System.Xml.Serialization;

    [MessageContract(WrapperName = "RetrieveProperties", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class RetrievePropertiesRequest
    {
        /// <summary>
        /// This is the managed object the operation runs on. Order places it as the first child of
        /// the wrapper, ahead of specSet, which is the order the server's schema expects.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        public ManagedObjectReference _this;

        /// <summary>
        /// XmlElement writes each spec as its own specSet element directly under the wrapper,
        /// instead of nesting them in an array element. For example, two specs give two sibling
        /// specSet elements.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 1)]
        [XmlElement("specSet")]
        public PropertyFilterSpec[] specSet;

        /// <summary>
        /// Declaring the two-argument constructor removes the implicit parameterless one, which the
        /// serializer needs to create the message, so it is written out explicitly.
        /// </summary>
        public RetrievePropertiesRequest()
        {
        }

        /// <summary>
        /// This stores both arguments as given, with no null checks.
        /// </summary>
        public RetrievePropertiesRequest(ManagedObjectReference _this, PropertyFilterSpec[] specSet)
        {
            this._this = _this;
            this.specSet = specSet;
        }
    }

    [MessageContract(WrapperName = "RetrievePropertiesResponse", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class RetrievePropertiesResponse
    {
        /// <summary>
        /// Each returned object is a repeated returnval element. When nothing matches, the array
        /// may be null rather than empty.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        [XmlElement("returnval")]
        public ObjectContent[] returnval;
    }

    [MessageContract(WrapperName = "RetrievePropertiesEx", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class RetrievePropertiesExRequest
    {
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        public ManagedObjectReference _this;

        /// <summary>
        /// This has the same unwrapped layout as in RetrievePropertiesRequest, and options follows
        /// it as the third element.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 1)]
        [XmlElement("specSet")]
        public PropertyFilterSpec[] specSet;

        /// <summary>
        /// When options.maxObjectsSpecified is false, maxObjects is not sent and the batch size is
        /// left to the server.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 2)]
        public RetrieveOptions options;

        /// <summary>
        /// This is kept for the serializer for the same reason as in RetrievePropertiesRequest.
        /// </summary>
        public RetrievePropertiesExRequest()
        {
        }

        public RetrievePropertiesExRequest(ManagedObjectReference _this, PropertyFilterSpec[] specSet, RetrieveOptions options)
        {
            this._this = _this;
            this.specSet = specSet;
            this.options = options;
        }
    }

    [MessageContract(WrapperName = "RetrievePropertiesExResponse", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class RetrievePropertiesExResponse
    {
        /// <summary>
        /// This is a single result rather than an array. Its objects field holds this batch, and
        /// its token must go to ContinueRetrievePropertiesExAsync to fetch the rest.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        public RetrieveResult returnval;
    }

    [MessageContract(WrapperName = "QueryOptions", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class QueryOptionsRequest
    {
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        public ManagedObjectReference _this;

        /// <summary>
        /// This is the option key, or a key prefix, to look up. The matches come back as
        /// OptionValue entries.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 1)]
        public string name;

        public QueryOptionsRequest()
        {
        }

        public QueryOptionsRequest(ManagedObjectReference _this, string name)
        {
            this._this = _this;
            this.name = name;
        }
    }

    [MessageContract(WrapperName = "QueryOptionsResponse", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class QueryOptionsResponse
    {
        /// <summary>
        /// Each match is a returnval element whose value is typed object, resolved through
        /// xsi:type.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        [XmlElement("returnval")]
        public OptionValue[] returnval;
    }

    [MessageContract(WrapperName = "CreateContainerView", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class CreateContainerViewRequest
    {
        /// <summary>
        /// This is the view manager to act on, as given by ServiceContent.viewManager.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        public ManagedObjectReference _this;

        /// <summary>
        /// This is the folder or other container whose contents the view lists.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 1)]
        public ManagedObjectReference container;

        /// <summary>
        /// These are the managed object type names to keep, each sent as its own type element. For
        /// example, the single entry VirtualMachine limits the view to virtual machines.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 2)]
        [XmlElement("type")]
        public string[] type;

        /// <summary>
        /// This is a plain bool with no Specified companion, so false is still written. With true,
        /// the view also takes in objects below the direct children.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 3)]
        public bool recursive;

        /// <summary>
        /// This is kept for the serializer, like the parameterless constructors of the other
        /// request messages.
        /// </summary>
        public CreateContainerViewRequest()
        {
        }

        public CreateContainerViewRequest(ManagedObjectReference _this, ManagedObjectReference container, string[] type, bool recursive)
        {
            this._this = _this;
            this.container = container;
            this.type = type;
            this.recursive = recursive;
        }
    }

    [MessageContract(WrapperName = "CreateContainerViewResponse", WrapperNamespace = "urn:vim25", IsWrapped = true)]
    public partial class CreateContainerViewResponse
    {
        /// <summary>
        /// This is the new view. The client's DestroyViewAsync takes this reference to remove it.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:vim25", Order = 0)]
        public ManagedObjectReference returnval;
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CreateContainerViewRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DestroyViewRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class QueryOptionsRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ReconfigureAutostartRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class QueryDvsConfigTargetRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizeVMRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ShutdownGuestRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class SuspendVMRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class PowerOffVMRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class PowerOnVMRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ReconfigVMRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CancelTaskRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class LogoutRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class LoginRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class RetrieveServiceContentRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CurrentTimeRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ImportVAppRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CreateImportSpecRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DestroyRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HttpNfcLeaseProgressRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HttpNfcLeaseAbortRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class HttpNfcLeaseCompleteRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DeleteDatastoreFileRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ReconfigureComputeResourceRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CreatePropertyCollectorRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ContinueRetrievePropertiesExRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class RetrievePropertiesExRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class WaitForUpdatesExRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class RetrievePropertiesRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CreateFilterRequestType
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DestroyPropertyFilterRequestType
    {
    }
}
