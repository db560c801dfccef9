namespace Daldario.Virtualization.MultiTenancy.Interfaces.Models
{
    /// <summary>
    /// The user of a tenant's virtual server; the password is given only to create it.
    /// </summary>
    public class VKscUserInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }
    }
}
