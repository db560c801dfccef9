/*
 * Issues and validates a session's JWTs. The constructor reads the issuer address and both
 * lifetimes from configuration and rejects lifetimes outside the allowed minute ranges, so a
 * constructed instance holds valid lifetimes. Create methods compute a UTC expiry, build the token
 * through a private generator and return it with that same expiry. Read methods validate a string
 * against the issuer and the matching keys from the shared encryption service. Access tokens are
 * signed and encrypted; refresh tokens are only signed.
 */
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Threading.Tasks;
using Configuration;
using Daldario.VIIS.Authorization.Jwt.Models;

namespace Daldario.VIIS.Authorization.Jwt.Services;

public class TokenService : ITokenService
{
    private readonly string _issuer;

    private readonly TimeSpan _accessTokenLifetime;

    private readonly TimeSpan _refreshTokenLifetime;

    private readonly JwtSecurityTokenHandler _tokenHandler = new();

    private readonly IIdentityEncryptionService _identityEncryptionService;

    /// <summary>
    /// Returns true when a whole-minute access lifetime is invalid, meaning below 1 or above the
    /// maximum: 0 or 1441 fails, while 1 and 1440 pass.
    /// </summary>
    internal static Func<int, bool> CheckAccessTokenLifetimeInvalidFunc = lifetime => lifetime < 1 || lifetime > TokenLifetimeConstants.MaxAccessTokenLifetimeInMinutes;

    /// <summary>
    /// Same range test for refresh lifetimes, with an upper bound of 14400 minutes.
    /// </summary>
    internal static Func<int, bool> CheckRefreshTokenLifetimeInvalidFunc =  lifetime => lifetime < 1 || lifetime > TokenLifetimeConstants.MaxRefreshTokenLifetimeInMinutes;

    public TokenService(IIdentityEncryptionService identityEncryptionService, IConfigDataProvider configDataProvider)
    {
        _identityEncryptionService = identityEncryptionService;
        _issuer = configDataProvider.Server.Address;

        var now = DateTime.UtcNow;

        var accessTokenLifetime = configDataProvider.Auth.Jwt.AccessTokenLifeTime;
        var refreshTokenLifetime = configDataProvider.Auth.Jwt.RefreshTokenLifeTime;
        // Minutes are the TimeSpan's total minutes truncated toward zero: 90 seconds gives 1 and
        // passes, 59 seconds gives 0 and fails, and 1440.5 minutes gives 1440 and passes.
        var accessTokenLifetimeMinutes = (int)(now.Add(accessTokenLifetime) - now).TotalMinutes;
        var refreshTokenLifetimeMinutes = (int)(now.Add(refreshTokenLifetime) - now).TotalMinutes;

        if (CheckAccessTokenLifetimeInvalidFunc(accessTokenLifetimeMinutes))
        {
            throw new ArgumentException($"AccessToken lifetime should be between 1 and {TokenLifetimeConstants.MaxAccessTokenLifetimeInMinutes} minutes");
        }

        if (CheckRefreshTokenLifetimeInvalidFunc(refreshTokenLifetimeMinutes))
        {
            throw new ArgumentException($"RefreshToken lifetime should be between 1 and {TokenLifetimeConstants.MaxRefreshTokenLifetimeInMinutes} minutes");
        }

        // The original TimeSpans are kept rather than the truncated minutes, so a 90-second
        // lifetime stays 90 seconds in issued tokens.
        _accessTokenLifetime = accessTokenLifetime;
        _refreshTokenLifetime = refreshTokenLifetime;
    }

    public AccessToken CreateAccessToken(CreateAccessTokenParameters tokenParams)
    {
        // The same UTC instant goes into the token's expiry claim and into the returned ValidTo,
        // so callers see the exact expiry.
        var expirationDate = DateTime.UtcNow.Add(_accessTokenLifetime);

        var tokenStr = GenerateAccessToken(tokenParams, expirationDate);
        return new AccessToken { Value = tokenStr, ValidTo = expirationDate };
    }

    public RefreshToken CreateRefreshToken(CreateRefreshTokenParameters tokenParams)
    {
        var expirationDate = DateTime.UtcNow.Add(_refreshTokenLifetime);

        var token = GenerateRefreshToken(tokenParams, expirationDate);
        return new RefreshToken { Value = token, ValidTo = expirationDate };
    }

    public async Task<TokenValidationResult> ReadAccessToken(string token)
    {
        // The issuer must equal the configured server address and the audience is ignored. Zero
        // clock skew rejects a token at its expiry instant. The decryption key is needed because
        // access tokens are issued encrypted.
        var validationParameters = new TokenValidationParameters
        {
            ValidateAudience = false,
            ValidateIssuer = true,
            ValidIssuers = new []{ _issuer },
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = _identityEncryptionService.AccessTokenSigningCredentials.Key,
            TokenDecryptionKey = _identityEncryptionService.AccessTokenEncryptingCredentials.Key,
            ClockSkew = TimeSpan.Zero
        };

        // Invalid tokens are reported through the result's IsValid and Exception instead of being
        // thrown.
        return await _tokenHandler.ValidateTokenAsync(token, validationParameters);
    }

    public async Task<TokenValidationResult> ReadRefreshToken(string token)
    {
        // Same as the access check, but uses the refresh signing key and no decryption key, since
        // refresh tokens are only signed.
        var validationParameters = new TokenValidationParameters
        {
            ValidateAudience = false,
            ValidateIssuer = true,
            ValidIssuers = new[] { _issuer },
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            IssuerSigningKey = _identityEncryptionService.RefreshTokenSigningCredentials.Key,
            ClockSkew = TimeSpan.Zero
        };

        return await _tokenHandler.ValidateTokenAsync(token, validationParameters);
    }

    private string GenerateAccessToken(CreateAccessTokenParameters tokenParams, DateTime expirationDate)
    {
        // The access token carries the username as the standard name claim, plus the session id.
        var claims = new List<Claim>
        {
            new(ClaimTypes.Name, tokenParams.Username), 
            new(TokenClaimConstants.SessionId, tokenParams.SessionId), 
        };

        var securityTokenDescriptor = new SecurityTokenDescriptor
        {
            Issuer = _issuer,
            Subject = new ClaimsIdentity(claims),
            Expires = expirationDate,
            SigningCredentials = _identityEncryptionService.AccessTokenSigningCredentials,
            EncryptingCredentials = _identityEncryptionService.AccessTokenEncryptingCredentials
        };

        // With both signing and encrypting credentials set, the handler signs the JWT and wraps it
        // in an encrypted JWE string.
        return _tokenHandler.CreateEncodedJwt(securityTokenDescriptor);
    }

    private string GenerateRefreshToken(CreateRefreshTokenParameters tokenParams, DateTime expirationDate)
    {
        // The refresh token carries only the session id. Without encrypting credentials, its
        // payload stays readable.
        var claims = new List<Claim>
        {
            new(TokenClaimConstants.SessionId, tokenParams.SessionId),
        };

        var securityTokenDescriptor = new SecurityTokenDescriptor
        {
            Issuer = _issuer,
            Subject = new ClaimsIdentity(claims),
            Expires = expirationDate,
            SigningCredentials = _identityEncryptionService.RefreshTokenSigningCredentials
        };

        return _tokenHandler.CreateEncodedJwt(securityTokenDescriptor);
    }
}
