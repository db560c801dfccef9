/*
 * Groups the OpenStack placement choices for an SVM: a flavor, a volume type, an availability zone
 * and a server group.
 */
using Daldario.Viis.Hypervisors.SettingsManagement;
using OpenstackClient.Model;

namespace Daldario.Viis.Hypervisors.OpenStack.Settings
{
    public class OpenStackSvmSettings : SimplexSettings
    {
        /// <summary>
        /// Each value is stored as given, with no null checks, and has a getter only, so it cannot
        /// change after construction.
        /// </summary>
        public OpenStackSvmSettings(
            FlavorDetails flavor, 
            VolumeTypeDetails volumeType,
            AvailabilityZoneDetails availabilityZone,
            ServerGroupDetails serverGroup)
        {
            Flavor = flavor;
            VolumeType = volumeType;
            AvailabilityZone = availabilityZone;
            ServerGroup = serverGroup;
        }

        public FlavorDetails Flavor { get; }
        public VolumeTypeDetails VolumeType { get; }
        public AvailabilityZoneDetails AvailabilityZone { get; }
        public ServerGroupDetails ServerGroup { get; }
    }
}
