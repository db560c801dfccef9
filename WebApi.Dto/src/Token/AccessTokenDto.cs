/*
 * Holds the string value of an access token, with no serialization attributes.
 */
namespace WebApi.Dto.Token;

public class AccessTokenDto
{
    public string? Value { get; set; }
}
