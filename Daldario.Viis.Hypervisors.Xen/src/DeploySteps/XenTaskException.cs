using System;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Xen.DeploySteps
{
    /// <summary>
    /// A task of the Xen host failed; ErrorInfo is the error the host gives, its code first (e.g.
    /// "SR_HAS_NO_PBDS").
    /// </summary>
    public class XenTaskException : Exception
    {
        public XenTaskException(IReadOnlyList<string> errorInfo)
            : base("Xen task failed: " + string.Join(", ", errorInfo))
        {
            ErrorInfo = errorInfo;
        }

        public IReadOnlyList<string> ErrorInfo { get; }
    }
}
