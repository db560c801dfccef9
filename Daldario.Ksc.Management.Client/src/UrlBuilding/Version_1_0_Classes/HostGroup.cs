/*
 * Provides the HostGroup method paths, each rendered as api/v1.0/HostGroup followed by "." and the
 * property name.
 */
using Daldario.Ksc.Management.Client.UrlBuilding.Base;

namespace Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes
{
    internal class HostGroup : UrlPart
    {
        public HostGroup(UrlPart parent) : base(parent, "HostGroup")
        {
        }

        /// <summary>
        /// Renaming any of these properties changes the URL sent, because the name is taken from
        /// the caller member.
        /// </summary>
        public MethodUrlPart AddGroup { get { return new MethodUrlPart(this); } }
        public MethodUrlPart GetGroupId { get { return new MethodUrlPart(this); } }
        public MethodUrlPart GetGroupInfoEx { get { return new MethodUrlPart(this); } }
        public MethodUrlPart GroupIdGroups { get { return new MethodUrlPart(this); } }
        public MethodUrlPart RemoveGroup { get { return new MethodUrlPart(this); } }
    }
}
