/*
 * Maps one user's KLSPL_USER_* JSON keys onto properties through System.Text.Json. The attribute
 * names, not the property names, must match the keys the server sends.
 */
namespace Daldario.Ksc.Management.Client.Dto.Common;

using System.Text.Json.Serialization;

/// <summary>
/// A user as the server lists it.
/// </summary>
public class UserAttributesDto
{
    [JsonPropertyName("KLSPL_USER_ID")]
    public int Id { get; set; }

    [JsonPropertyName("KLSPL_USER_NAME")]
    public string Name { get; set; }

    [JsonPropertyName("KLSPL_USER_PWD")]
    public string Password { get; set; }

    /// <summary>
    /// Bound to bool, so the JSON must hold true or false here; with default options a number in
    /// this field fails deserialization.
    /// </summary>
    [JsonPropertyName("KLSPL_USER_ENABLED")]
    public bool Enabled { get; set; }

    [JsonPropertyName("KLSPL_USER_FULL_NAME")]
    public string FullName { get; set; }

    [JsonPropertyName("KLSPL_USER_DESCRIPTION")]
    public string Description { get; set; }

    [JsonPropertyName("KLSPL_USER_MAIL")]
    public string Email { get; set; }

    [JsonPropertyName("KLSPL_USER_PHONE")]
    public string Phone { get; set; }

    [JsonPropertyName("KLSPL_USER_UIS")]
    public bool IsUis { get; set; }
}
