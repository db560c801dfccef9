/*
 * Rejects endpoints whose reported API type is not exactly "VirtualCenter" (case-sensitive) by
 * throwing a diagnostics problem code. Otherwise it returns the same ServiceContent, so the check
 * can sit in a call chain.
 */
namespace Daldario.Viis.Hypervisors.VmWare.Extensions
{
    using VimApi;

    public static class ServiceContentExtensions
    {
        private const string VCenterApiType = "VirtualCenter";

        public static ServiceContent ThrowIfApiTypeIsNotVCenter(this ServiceContent serviceContent)
        {
            if (serviceContent.about.apiType != VCenterApiType)
            {
                throw new Core.Exceptions.DiagnosticsException(Core.ProblemCodes.RemoteHypervisorApiTypeIsNotSupported);
            }

            return serviceContent;
        }
    }
}
