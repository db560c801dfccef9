/*
 * Sorts XenAPI Failure exceptions by their ErrorDescription list. The first entry is the error
 * code and is compared without regard to case. For an invalid handle, the second entry must also
 * name "VM", so stale handles of other object types are not matched.
 */
using System;
using System.Linq;

using XenAPI;

namespace Daldario.Viis.Hypervisors.Xen.Extensions
{
    public static class XenFailureExtensions
    {
        private const string HandleIsInvalid = "HANDLE_INVALID";
        private const string SecondaryHostErrorDescription = "HOST_IS_SLAVE";
        private const string FailedSessionAuthenticationErrorDescription = "SESSION_AUTHENTICATION_FAILED";
        private const string VirtualMachineErrorSource = "VM";

        public static bool IsCausedByInvalidVirtualMachineReference(this Failure failure) =>
            failure.ErrorDescriptionIsEqualTo(HandleIsInvalid) && failure.ErrorSourceIsEqualTo(VirtualMachineErrorSource);

        public static bool IsCausedByConnectionToSecondaryHost(this Failure failure) =>
            failure.ErrorDescriptionIsEqualTo(SecondaryHostErrorDescription);

        public static bool IsCausedByFailedSessionAuthentication(this Failure failure) =>
            failure.ErrorDescriptionIsEqualTo(FailedSessionAuthenticationErrorDescription);

        private static bool ErrorDescriptionIsEqualTo(this Failure failure, string proposedDescription) =>
            failure.ErrorDescription.First().Equals(proposedDescription, StringComparison.OrdinalIgnoreCase);

        private static bool ErrorSourceIsEqualTo(this Failure failure, string proposedErrorSource) =>
            failure.ErrorDescription.Count >= 2 && failure.ErrorDescription[1].Equals(proposedErrorSource, StringComparison.OrdinalIgnoreCase);
    }
}
