/*
 * Exposes the JWT authentication settings as one settable property.
 */
namespace Configuration.Model
{
    public interface IAuthConfigDataProvider
    {
        JwtSettings Jwt { get; set; }
    }
}
