using Daldario.Viis.Hypervisors.Kvm.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

namespace Daldario.Viis.Hypervisors.Proxmox.Extensions
{
    /// <summary>
    ///     Extensions for working with Python scripts.
    /// </summary>
    public static class ScriptsExecutionSessionExtensions
    {
        /// <summary>
        ///     Extension for getting RAM info from Python scripts.
        /// </summary>
        public static RamInfo GetRamInfo(this ScriptsExecutionSessionBase scriptsExecutionSession)
        {
            // Runs GetRamInfoScript in the given session and returns its result as RamInfo.
            return scriptsExecutionSession.RunScript<GetRamInfoScript, RamInfo>();
        }
    }
}
