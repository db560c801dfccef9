/*
 * OpenStack settings that Clone copies field by field when the infrastructure type is an OpenStack
 * platform.
 */
namespace Daldario.Viis.Infrastructures.Model.OpenStack
{
    public class OpenStackSpecificSettings : InfrastructureSpecificSettingsBase
    {
        public string Protocol { get; set; }
        public string RegionId { get; set; }
    }
}
