/*
 * Entry point for the fluent endpoint paths, such as UrlBuilder.Api.V10.HostGroup.AddGroup. Each
 * property getter creates a new part with the current part as its parent, so no state is shared
 * between calls. The chain renders from the root as "api", then "api/v1.0", then the service
 * segment.
 */
using System.Runtime.CompilerServices;
using Daldario.Ksc.Management.Client.UrlBuilding.Base;
using Daldario.Ksc.Management.Client.UrlBuilding.Version_1_0_Classes;

namespace Daldario.Ksc.Management.Client.UrlBuilding
{
    internal class Api: UrlPart
    {
        /// <summary>
        /// Api is created with a null parent by UrlBuilder, so "api" is the first segment.
        /// </summary>
        public Api(UrlPart parent) : base(parent, "api")
        {
        }

        public Version_1_0 V10
        {
            get { return new Version_1_0(this); }
        }
    }

    internal class Version_1_0: UrlPart
    {
        /// <summary>
        /// Adds "v1.0" as the segment after "api".
        /// </summary>
        public Version_1_0(UrlPart parent) : base(parent, "v1.0")
        {
        }

        /// <summary>
        /// Each service property returns a new part whose parent is this version part.
        /// </summary>
        public Session Session
        {
            get { return new Session(this); }
        }

        public SecurityPolicy SecurityPolicy
        {
            get { return new SecurityPolicy(this); }
        }

        public VServers VServers
        {
            get { return new VServers(this); }
        }

        public HostGroup HostGroup
        {
            get { return new HostGroup(this); }
        }

        public AsyncActionStateChecker AsyncActionStateChecker
        {
            get { return new AsyncActionStateChecker(this); }
        }

        public HstAccessControl HstAccessControl
        {
            get { return new HstAccessControl(this); }
        }
    }

    internal static class UrlBuilder
    {
        public static Api Api
        {
            // A new root is built on every access.
            get { return new Api(null); }
        }
    }
}
