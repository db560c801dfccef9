using System.Diagnostics.CodeAnalysis;

namespace Daldario.Virtualization.Models
{
    /// <summary>
    /// Base model dedicated to represent infrastructure specified connection details
    /// </summary>
    public abstract class ConnectionDetailsBase
    {
        /// <summary>
        /// Only derived types call this; each must implement Clone so Infrastructure.Clone can copy
        /// connection details without knowing the platform.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected ConnectionDetailsBase()
        { }

        /// <summary>
        /// Creates for the current instance copy
        /// </summary>
        /// <returns>Copy of specific instance</returns>
        public abstract ConnectionDetailsBase Clone();
    }
}
