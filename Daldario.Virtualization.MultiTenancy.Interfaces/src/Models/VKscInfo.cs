namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    /// <summary>
    /// The virtual server of a tenant on the management server.
    /// </summary>
    public class VKscInfo
    {
        public int? Id { get; set; }

        public string Uid { get; set; }

        public string Name { get; set; }

        public VKscUserInfo User { get; set; }
    }
}
