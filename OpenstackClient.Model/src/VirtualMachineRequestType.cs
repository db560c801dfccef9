/*
 * Lists the kinds of VM state-change requests and the endpoint interface kinds; Unknown is the
 * default interface kind.
 */
using System.Security.Authentication.ExtendedProtection;

namespace OpenstackClient.Model
{
    public enum VirtualMachineRequestType
    {
        EnableRequest,
        DisableRequest,
        RebootRequest,
        PauseRequest,
        SuspendRequest,
        ResumeRequest
    }
    public enum EndpointInterfaceType
    {
        Unknown,
        Admin,
        Public,
        Internal
    }
}
