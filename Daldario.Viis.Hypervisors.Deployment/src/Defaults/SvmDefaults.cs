using Daldario.Viis.Hypervisors.Core;

namespace Daldario.Viis.Hypervisors.Deployment.Defaults
{
    /// <summary>
    /// Contains all primary paths that SVM.KLAS uses
    /// </summary>
    public static class SvmPathConstants
    {
        /// <summary>
        /// Contains specific folder for go_agent bins
        /// </summary>
        /// <remarks>
        /// Parent folder is <see cref="VmToolkit.svmninstFolderPath"/>
        /// </remarks>
        public const string LightAgentBinariesPath = "/var/opt/daldario/la/patches/default_patch_index/bin";
    }

    /// <summary>
    /// Default SVM system resources
    /// </summary>
    public static class SvmSystemResourcesDefaults
    {
        /// <summary>
        /// Default size of RAM (in bytes) that will be added to VM, 2 GB.
        /// </summary>
        public const long RandomAccessMemorySize = 2147483648L;

        /// <summary>
        /// Default count of processors that will be added to VM.
        /// </summary>
        public const int ProcessorsCount = 2;
    }
}
