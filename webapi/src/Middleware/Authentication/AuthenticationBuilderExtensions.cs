/*
 * Registers each authentication handler with the builder under a scheme name, so that policies can
 * refer to it by that name. Every method returns the builder so calls chain, and passes null as
 * the options setup, which leaves the scheme options at their defaults.
 */
using AspNet.WebApi.Core.Extension;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;

namespace webapi.Middleware.Authentication;

/// <summary>
/// Registers the service's authentication schemes under the names that the policies list.
/// </summary>
public static class AuthenticationBuilderExtensions
{
  public static AuthenticationBuilder AddSessionTokenAuthenticationSchema(this AuthenticationBuilder builder)
  {
    // The name registered here must match the one a policy lists, or the policy cannot find this
    // scheme.
    return builder.AddScheme<AuthenticationSchemeOptions, SessionTokenAuthenticationHandler>(
      AuthenticationSchemaNames.SessionTokenAuthentication, null);
  }

  public static AuthenticationBuilder AddBasicAuthenticationSchema(this AuthenticationBuilder builder)
  {
    return builder.AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(
      AuthenticationSchemaNames.BasicAuthentication, null);
  }

  /// <summary>
  /// Only the access-token scheme uses JwtBearerOptions and the standard Bearer scheme name rather
  /// than an AuthenticationSchemaNames constant.
  /// </summary>
  public static AuthenticationBuilder AddJwtAccessTokenAuthenticationSchema(this AuthenticationBuilder builder)
  {
    // JWT.AccessToken and JWT.RefreshToken each hold a class named JwtAuthenticationHandler, so
    // the namespace prefix picks the handler.
    return builder.AddScheme<JwtBearerOptions, JWT.AccessToken.JwtAuthenticationHandler>(
      JwtBearerDefaults.AuthenticationScheme, null);
  }

  public static AuthenticationBuilder AddJwtRefreshTokenAuthenticationSchema(this AuthenticationBuilder builder)
  {
    return builder.AddScheme<AuthenticationSchemeOptions, JWT.RefreshToken.JwtAuthenticationHandler>(
      AuthenticationSchemaNames.RefreshTokenAuthentication, null);
  }

  public static AuthenticationBuilder AddGuestAuthenticationSchema(this AuthenticationBuilder builder)
  {
    return builder.AddScheme<AuthenticationSchemeOptions, GuestAuthenticationHandler>(
      AuthenticationSchemaNames.GuestAuthentication, null);
  }
}
