/*
 * Registers the authentication and session services in the dependency-injection container, plus a
 * certificate-manager configuration provider built from its own configuration source. The
 * authentication services are transient. The token, session, encryption, secret-key and
 * auth-config services are singletons, so one instance of each is shared for the container's
 * lifetime.
 */
using AuthConfiguration.Interfaces;
using CertificateHelper;
using Configuration;
using Configuration.CertificateManager;
using Daldario.VIIS.Authorization.Jwt.Services;
using Daldario.VIIS.Authorization.Jwt.Services.Interfaces;
using Daldario.VIIS.Authorization.Services.Interfaces;
using Daldario.VIIS.Authorization.Services.Sessions;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Persistence.NHibernateDatabase.Auth;
using webapi.Controllers.Auth;
using webapi.Middleware.Authentication;
using webapi.Middleware.Authentication.JWT.AccessToken;
using webapi.Middleware.Authentication.JWT.RefreshToken;

namespace ViisLaService.StartupConfig.ServiceExtensions;

public static class ServiceExtensions
{
    public static void AddAuthorizationDependencies(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddTransient<ApiV3SessionControllerExceptionFilterAttribute>();
        serviceCollection.AddTransient<IViisBasicAuthenticationService, ViisBasicAuthenticationService>();
        serviceCollection.AddTransient<IViisSessionTokenAuthenticationService, ViisSessionTokenAuthenticationService>();
        // Two different interfaces share the name IViisJwtAuthenticationService, so full
        // namespaces tell the access-token and refresh-token registrations apart.
        serviceCollection.AddTransient<webapi.Middleware.Authentication.JWT.AccessToken.IViisJwtAuthenticationService, ViisJwtAccessTokenAuthenticationService>();
        serviceCollection.AddTransient<webapi.Middleware.Authentication.JWT.RefreshToken.IViisJwtAuthenticationService, ViisJwtRefreshTokenAuthenticationService>();
        serviceCollection.AddTransient<IViisGuestAuthenticationService, ViisGuestAuthenticationService>();

        // Each singleton is created on its first resolution and then shared by every consumer.
        serviceCollection.AddSingleton<ISessionTokenService, SessionTokenService>();
        serviceCollection.AddSingleton<ITokenService, TokenService>();
        serviceCollection.AddSingleton<ISessionService, SessionService>();
        serviceCollection.AddSingleton<IIdentityEncryptionService, IdentityEncryptionService>();
        serviceCollection.AddSingleton<ISecretKeysProvider, DatabaseSecretKeysProvider>();
        serviceCollection.AddSingleton<IAuthConfigDataReader, AuthConfigDataProvider>();
    }

    public static void RegisterUtilitiesBindings(this IServiceCollection serviceCollection, IConfiguration certificateManagerConfig)
    {
        // The factory runs on first resolution, after the container is built, so the registered
        // IComponentLogger can be resolved. The certificate-manager configuration passed to this
        // method is captured by the closure and read through a ConfigReader sharing that logger.
        serviceCollection.AddSingleton<ICertificateManagerConfigDataProvider>(s =>
                                                                                 {
                                                                                     var logger = s.GetRequiredService<IComponentLogger>();
                                                                                     return new CertificateManagerConfigDataProvider(new ConfigReader(certificateManagerConfig, logger), logger);
                                                                                 });
    }
}
