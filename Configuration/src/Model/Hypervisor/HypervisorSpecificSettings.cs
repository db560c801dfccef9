/*
 * Groups hypervisor-specific settings; only an OpenStack group is held here.
 */
namespace Configuration.Model.Hypervisor
{
    public class HypervisorSpecificSettings : IHypervisorSpecificSettings
    {
        public IOpenstackConfigDataProvider OpenstackSettings { get; set; }
    }
}
