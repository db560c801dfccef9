namespace OpenstackClient.Interfaces
{
    using System;

    using OpenstackClient.Model;

    /// <summary>
    /// Represent Openstack settings provider
    /// </summary>
    public interface IOpenstackSettingsProvider
    {
        /// <summary>
        /// Gets default http port
        /// </summary>
        int DefaultHttpPort { get; }

        /// <summary>
        /// Gets default https port
        /// </summary>
        int DefaultHttpsPort { get; }

        /// <summary>
        /// Keystone api version
        /// </summary>
        string KeystoneApiVersion { get; }

        /// <summary>
        /// Gets endpoint interface type
        /// </summary>
        EndpointInterfaceType EndpointInterfaceType { get; }

        /// <summary>
        /// Gets connection status period
        /// </summary>
        TimeSpan ConnectionStatusPeriod { get; }

        /// <summary>
        /// Volume image copy to volume timeout
        /// </summary>
        TimeSpan CreateVolumeTimeout { get; }

        /// <summary>
        /// Supported Svm versions
        /// </summary>
        Version[] SupportedSvmVersions { get; }

        /// <summary>
        /// Minimal flavor disc size in gigabytes.
        /// </summary>
        int MinFlavorDiskInGigabytes { get; }

        /// <summary>
        /// Minimal flavor RAM amount in megabytes.
        /// </summary>
        long MinFlavorRamInMegabytes { get; }

        /// <summary>
        /// Minimal flavor vCPUs amount.
        /// </summary>
        int MinFlavorVCpus { get; }
    }
}
