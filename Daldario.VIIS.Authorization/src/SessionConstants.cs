/*
 * Holds the session parameter keys under which token hashes are stored and read.
 */
namespace Daldario.VIIS.Authorization
{
    public class SessionConstants
    {
        #region Constants

        public const string AccessTokenHashKey = "AccessTokenHash";
        public const string RefreshTokenHashKey = "RefreshTokenHash";

        #endregion
    }
}
