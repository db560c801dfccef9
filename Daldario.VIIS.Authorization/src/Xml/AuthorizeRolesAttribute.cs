/*
 * Role authorization attribute whose denial responses are written as application/xml.
 */
namespace Daldario.VIIS.Authorization.Xml
{
    public class AuthorizeRolesAttribute : AuthorizeRolesAttributeBase
    {
        #region Constructor

        public AuthorizeRolesAttribute(string authPolicy, params string[] roles)
            : base(authPolicy, "application/xml", roles)
        {
        }

        #endregion
    }
}
