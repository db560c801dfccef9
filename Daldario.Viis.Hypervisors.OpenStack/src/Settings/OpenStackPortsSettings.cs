/*
 * Carries the port definitions to be used for SVM networks, set once through the constructor and
 * read-only from outside.
 */
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.SettingsManagement;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack.Settings
{
    public class OpenStackPortsSettings : SimplexSettings
    {
        public IEnumerable<Port> SvmNetworkPortSettings { get; private set; }

        public OpenStackPortsSettings(IEnumerable<Port> svmNetworkPortSettings)
        {
            SvmNetworkPortSettings = svmNetworkPortSettings;
        }
    }
}
