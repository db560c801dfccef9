/*
 * Provides the user management paths under api/v1.0/SecurityPolicy, each named after its property.
 */
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes
{
    internal class SecurityPolicy : UrlPart
    {
        public SecurityPolicy(UrlPart parent) : base(parent, "SecurityPolicy")
        {
        }

        /// <summary>
        /// The rendered path is api/v1.0/SecurityPolicy.AddUser; the other two follow the same
        /// form.
        /// </summary>
        public MethodUrlPart AddUser { get { return new MethodUrlPart(this); } }
        public MethodUrlPart DeleteUser { get { return new MethodUrlPart(this); } }
        public MethodUrlPart GetUsers { get { return new MethodUrlPart(this); } }
    }
}
