/*
 * Holds OpenStack configuration values: the Keystone API version, the endpoint interface type, two
 * time spans for connection status and volume creation, and the SVM versions counted as supported.
 */
using System;
using Daldario.Viis.Hypervisors.SettingsManagement;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack.Settings
{
    public class OpenStackConfigSettings : SimplexSettings
    {
        public string OpenstackKeystoneApiVersion { get; set; }
        public EndpointInterfaceType OpenstackEndpointInterfaceType { get; set; }
        public TimeSpan OpenstackConnectionStatusPeriod { get; set; }
        public TimeSpan OpenstackCreateVolumeTimeout { get; set; }
        public Version[] SupportedSvmVersions { get; set; }
    }
}
