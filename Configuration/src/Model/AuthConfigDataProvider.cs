/*
 * Holds the JWT token lifetime settings read under Auth:Jwt.
 */
namespace Configuration.Model
{
    public class AuthConfigDataProvider : IAuthConfigDataProvider
    {
        public JwtSettings Jwt { get; set; }
    }
}
