/*
 * Provides the access-control paths for reading and writing a virtual server's ACL under
 * api/v1.0/HstAccessControl.
 */
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes
{
    internal class HstAccessControl : UrlPart
    {
        public HstAccessControl(UrlPart parent) : base(parent, "HstAccessControl")
        {
        }

        /// <summary>
        /// The property name is used verbatim as the server method name.
        /// </summary>
        public MethodUrlPart GetScVServerAcl { get { return new MethodUrlPart(this); } }
        public MethodUrlPart SetScVServerAcl { get { return new MethodUrlPart(this); } }
    }
}
