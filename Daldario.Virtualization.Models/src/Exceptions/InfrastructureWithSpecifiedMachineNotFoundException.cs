using System.Net;

namespace Daldario.Virtualization.Models.Exceptions
{
    /// <summary>
    ///     The exception that is thrown when infrastructure with specified machine id not found.
    /// </summary>
    public class InfrastructureWithSpecifiedMachineNotFoundException : VirtualizationException
    {
        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="InfrastructureWithSpecifiedMachineNotFoundException"/> class with
        ///     a specified machine id
        /// </summary>
        /// <param name="uuid">Virtual machine id.</param>
        public InfrastructureWithSpecifiedMachineNotFoundException(string uuid)
            : base(HttpStatusCode.NotFound, $"Infrastructure with machine '{uuid}' was not found")
        { }
    }
}
