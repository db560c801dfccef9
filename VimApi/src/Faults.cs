// Fault types of the vim25 SOAP API (namespace urn:vim25): the details of SOAP faults and of failed tasks.
// Every fault derives from MethodFault; a fault detail element is named after its type with "Fault" added.
#nullable disable
namespace VimApi
{
    using System.Xml.Serialization;

    [XmlInclude(typeof(RuntimeFault))]
    [XmlInclude(typeof(InvalidProperty))]
    [XmlInclude(typeof(InvalidCollectorVersion))]
    [XmlInclude(typeof(VimFault))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class MethodFault
    {
    }

    [XmlInclude(typeof(SecurityError))]
    [XmlInclude(typeof(ManagedObjectNotFound))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class RuntimeFault : MethodFault
    {
    }

    [XmlInclude(typeof(NoPermission))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class SecurityError : RuntimeFault
    {
    }

    [XmlInclude(typeof(NotAuthenticated))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class NoPermission : SecurityError
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class NotAuthenticated : NoPermission
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidProperty : MethodFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidCollectorVersion : MethodFault
    {
    }

    [XmlInclude(typeof(InvalidLogin))]
    [XmlInclude(typeof(InvalidLocale))]
    [XmlInclude(typeof(InvalidState))]
    [XmlInclude(typeof(TaskInProgress))]
    [XmlInclude(typeof(VmConfigFault))]
    [XmlInclude(typeof(ConcurrentAccess))]
    [XmlInclude(typeof(FileFault))]
    [XmlInclude(typeof(InvalidDatastore))]
    [XmlInclude(typeof(OutOfBounds))]
    [XmlInclude(typeof(DuplicateName))]
    [XmlInclude(typeof(InvalidName))]
    [XmlInclude(typeof(InsufficientResourcesFault))]
    [XmlInclude(typeof(Timedout))]
    [XmlInclude(typeof(ToolsUnavailable))]
    [XmlInclude(typeof(CustomizationFault))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class VimFault : MethodFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidLogin : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidLocale : VimFault
    {
    }

    [XmlInclude(typeof(InvalidPowerState))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidState : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidPowerState : InvalidState
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ManagedObjectNotFound : RuntimeFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class TaskInProgress : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class VmConfigFault : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ConcurrentAccess : VimFault
    {
    }

    [XmlInclude(typeof(CannotDeleteFile))]
    [XmlType(Namespace = "urn:vim25")]
    public partial class FileFault : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CannotDeleteFile : FileFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidDatastore : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class OutOfBounds : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class DuplicateName : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InvalidName : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class InsufficientResourcesFault : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class Timedout : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class ToolsUnavailable : VimFault
    {
    }

    [XmlType(Namespace = "urn:vim25")]
    public partial class CustomizationFault : VimFault
    {
    }
}
