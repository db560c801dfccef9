/*
 * Provides the virtual server paths under api/v1.0/VServers, each rendered with "." and the
 * property name.
 */
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes
{
    internal class VServers : UrlPart
    {
        public VServers(UrlPart parent) : base(parent, "VServers")
        {
        }

        /// <summary>
        /// The property names must match the server's method names exactly, since they form the
        /// URL.
        /// </summary>
        public MethodUrlPart AddVServerInfo { get { return new MethodUrlPart(this); } }
        public MethodUrlPart DelVServer { get { return new MethodUrlPart(this); } }
        public MethodUrlPart GetVServers { get { return new MethodUrlPart(this); } }
    }
}
