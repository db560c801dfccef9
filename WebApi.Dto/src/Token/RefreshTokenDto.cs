/*
 * Holds the string value of a refresh token, with no serialization attributes.
 */
namespace WebApi.Dto.Token;

public class RefreshTokenDto
{
    public string? Value { get; set; }
}
