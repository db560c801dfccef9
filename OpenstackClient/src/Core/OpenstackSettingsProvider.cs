/*
 * Mutable settings with defaults: HTTP and HTTPS ports, Keystone API version, endpoint interface,
 * connection check period, volume creation timeout, supported versions and minimum flavor sizes.
 */
using System;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace OpenstackClient.Core
{
    /// <summary>
    /// Settings of the Openstack client; callers set what their configuration holds, the rest keeps
    /// these defaults.
    /// </summary>
    public class OpenstackSettingsProvider : IOpenstackSettingsProvider
    {
        public int DefaultHttpPort { get; set; } = 80;

        public int DefaultHttpsPort { get; set; } = 443;

        public string KeystoneApiVersion { get; set; } = "v3";

        public EndpointInterfaceType EndpointInterfaceType { get; set; } = EndpointInterfaceType.Public;

        /// <summary>
        /// Period of OpenstackManager's token check; zero or less turns the check off.
        /// </summary>
        public TimeSpan ConnectionStatusPeriod { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan CreateVolumeTimeout { get; set; } = TimeSpan.FromMinutes(15);

        /// <summary>
        /// Empty by default, so no version is listed until a caller sets one.
        /// </summary>
        public Version[] SupportedSvmVersions { get; set; } = Array.Empty<Version>();

        public int MinFlavorDiskInGigabytes { get; set; } = 30;

        public long MinFlavorRamInMegabytes { get; set; } = 2048;

        public int MinFlavorVCpus { get; set; } = 2;
    }
}
