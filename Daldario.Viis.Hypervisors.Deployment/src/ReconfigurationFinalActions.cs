/*
 * Bit flags for the final actions after reconfiguration; the values combine, and NoAction is zero.
 */
using System;

namespace Daldario.Viis.Hypervisors.Deployment
{
    [Flags]
    public enum ReconfigurationFinalActions
    {
        NoAction = 0,
        SshDaemonRestart = 1 << 0,
        ScanServerRestart = 1 << 1,
        SvmReboot = 1 << 2,
        NetworkRestart = 1 << 3
    }
}
