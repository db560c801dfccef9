/*
 * Exception for a failed vCenter task; its message is the fault's localized message, and the full
 * fault descriptor stays available.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
    using System;

    using VimApi;

    public class VmWareTaskException : ApplicationException
    {
        public VmWareTaskException(LocalizedMethodFault faultDescriptor)
            : base(faultDescriptor.localizedMessage)
        {
            FaultDescriptor = faultDescriptor;
        }

        public LocalizedMethodFault FaultDescriptor { get; }
    }
}
