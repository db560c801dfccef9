/*
 * Holds the security flags string exactly as read from configuration.
 */
namespace Configuration.Model
{
    public class SecurityConfigDataProvider : ISecurityConfigDataProvider
    {
        public string SecurityFlags { get; set; }
    }
}
