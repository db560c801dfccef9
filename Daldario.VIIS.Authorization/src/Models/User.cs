/*
 * Holds a user's name, IP, domain and roles; SessionInfo copies the first three.
 */
namespace Daldario.VIIS.Authorization.Models
{
    public class User
    {
        #region Properties

        public string Name { get; set; }
        public string Ip { get; set; }
        public string Domain { get; set; }
        public string[] Roles { get; set; }

        #endregion
    }
}
