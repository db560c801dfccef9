/*
 * Encoded access token string paired with its UTC expiry time.
 */
using System;

namespace Daldario.VIIS.Authorization.Jwt.Models;

public class AccessToken
{
    public string Value { get; set; }

    public DateTime ValidTo { get; set; }
}
