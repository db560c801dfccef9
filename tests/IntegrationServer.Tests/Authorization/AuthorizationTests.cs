/*
 * Builds the token services on a fresh test database and checks both halves of access control. A
 * token made for a session reads back valid with its session id and user name, is refused once one
 * character of it changes, and reports SecurityTokenExpiredException once past its expiry. The
 * role attribute is then run directly on filter contexts for three users: an anonymous guest, a
 * signed-in user without the Admin role, and an admin.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Daldario.VIIS.Authorization;
using Daldario.VIIS.Authorization.Jwt.Services;
using Daldario.VIIS.Authorization.Services.Sessions;
using Daldario.VIIS.Logging;
using IntegrationServer.Tests.Persistence;
using IntegrationServer.Tests.Service;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.IdentityModel.Tokens;
using Persistence.NHibernateDatabase.Auth;
using Xunit;
using SessionUser = Daldario.VIIS.Authorization.Models.User;
using User = Persistence.NHibernateDatabase.Scheme.Models.Users.User;

namespace IntegrationServer.Tests.Authorization;

public class AuthorizationTests
{
    [Fact]
    public async Task AccessTokenOfASessionValidatesUnlessTamperedOrExpired()
    {
        using var database = new TestDatabase();
        var logger = ComponentLogger.CreateEmptyLogger();
        var authConfig = new AuthConfigDataProvider(database.SessionFactory, new ReversingEncryption(), logger);
        authConfig.Initialize();
        // The signing and encrypting keys come from the auth settings just initialized in the test
        // database, and the expired token below is made with the same ones.
        var encryption = new IdentityEncryptionService(new DatabaseSecretKeysProvider(authConfig));
        var config = TestDatabase.Settings(new() { ["Server:Address"] = "http://127.0.0.1:8080", ["Auth:Jwt:AccessTokenLifetimeInMinutes"] = "5" });
        var tokenService = new TokenService(encryption, config);
        var tokens = new SessionTokenService(new SessionService(), tokenService)
            .CreateSessionTokens(new SessionUser { Name = "admin", Ip = "127.0.0.1" });

        var valid = await tokenService.ReadAccessToken(tokens.AccessToken.Value);
        Assert.True(valid.IsValid, valid.Exception?.ToString());
        Assert.Equal(tokens.Session.Id, valid.Claims["SessionId"]);
        Assert.Equal("admin", valid.Claims[ClaimTypes.Name]);

        // An encrypted token in compact form has five dot-separated parts, and the fourth is the
        // ciphertext. Its middle character is swapped for a different one: with a 200-character
        // part, index 100 becomes 'B' if it was 'A' and 'A' otherwise, so the token always changes
        // and its integrity check must fail.
        var parts = tokens.AccessToken.Value.Split('.');
        var middle = parts[3].Length / 2;
        parts[3] = parts[3][..middle] + (parts[3][middle] == 'A' ? 'B' : 'A') + parts[3][(middle + 1)..];
        Assert.False((await tokenService.ReadAccessToken(string.Join('.', parts))).IsValid);

        // Signed and encrypted with the same keys and claims, but expired two seconds ago.
        var expired = new JwtSecurityTokenHandler().CreateEncodedJwt(new SecurityTokenDescriptor
        {
            Issuer = "http://127.0.0.1:8080",
            Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, "admin"), new Claim("SessionId", tokens.Session.Id) }),
            NotBefore = DateTime.UtcNow.AddMinutes(-1), IssuedAt = DateTime.UtcNow.AddMinutes(-1), Expires = DateTime.UtcNow.AddSeconds(-2),
            SigningCredentials = encryption.AccessTokenSigningCredentials,
            EncryptingCredentials = encryption.AccessTokenEncryptingCredentials
        });
        // ReadAccessToken reports failure through its result rather than by throwing, so the
        // expiry shows as the Exception the result carries.
        var expiredCheck = await tokenService.ReadAccessToken(expired);
        Assert.IsType<SecurityTokenExpiredException>(expiredCheck.Exception);
    }

    [Fact]
    public void AuthorizeRolesRefusesAGuestWith401AndASignedInUserWith403()
    {
        var attribute = new Daldario.VIIS.Authorization.Xml.AuthorizeRolesAttribute(AuthPolicies.V1Auth, RoleNames.AdminRole);
        // Turns a user into a Basic principal, runs the attribute's filter on an otherwise empty
        // action context and returns the context; a null Result means the request may go on.
        AuthorizationFilterContext Run(User user)
        {
            var httpContext = new DefaultHttpContext { User = user.CreateAuthenticationTicket("Basic").Principal };
            var context = new AuthorizationFilterContext(
                new ActionContext(httpContext, new RouteData(), new ActionDescriptor()), new List<IFilterMetadata>());
            attribute.OnAuthorization(context);
            return context;
        }

        var guest = Assert.IsType<UnauthorizedObjectResult>(Run(new User { Name = "guest", Roles = "Guest", IsAnonymous = true }).Result);
        Assert.Equal(401, guest.StatusCode);
        Assert.Equal("application/xml", guest.ContentTypes.Single());
        // This user is not anonymous but has no Admin among its roles, so it is refused as
        // forbidden rather than as unauthenticated.
        var forbidden = Assert.IsType<ObjectResult>(Run(new User { Name = "svm", Roles = "ValuePublisher,ValueConsumer" }).Result);
        Assert.Equal(403, forbidden.StatusCode);
        Assert.Null(Run(new User { Name = "admin", Roles = "ValueConsumer,Admin" }).Result);
    }
}
