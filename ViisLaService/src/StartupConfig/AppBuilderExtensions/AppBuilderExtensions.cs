/*
 * Startup helpers for the ASP.NET Core pipeline and process-wide settings. UseContextRewriter
 * normalizes request paths before routing. UseIntegrityCheck runs a stale board-item cleanup at
 * startup and hands it to a periodic task. ConfigureProxy sets the shared HttpClient proxy from
 * configuration, extracting optional credentials embedded in the proxy URI.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Boards.Interfaces;
using Common;
using Configuration;
using Configuration.Model;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Utils;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace ViisLaService.StartupConfig.AppBuilderExtensions;

public static class AppBuilderExtensions
{
    public static IApplicationBuilder UseContextRewriter(this IApplicationBuilder app, IComponentLogger logger)
    {
        // Collapses repeated slashes in the request path while keeping its leading and trailing
        // slash, e.g. '/api//v3/boards/' becomes '/api/v3/boards/'.
        return app.UseRewriter(new RewriteOptions().Add(context =>
                                                        {
                                                            var request = context.HttpContext.Request;

                                                            // An empty request path has no value and needs no
                                                            // normalizing.
                                                            if (request.Path.HasValue is false)
                                                            {
                                                                return;
                                                            }

                                                            var path = request.Path.Value?.Trim() ?? string.Empty;

                                                            // Repeated slashes produce empty segments, e.g.
                                                            // '/a//b' splits into '', 'a', '', 'b'; dropping
                                                            // them is what collapses the runs.
                                                            var parts = path
                                                                        .Split("/", StringSplitOptions.None)
                                                                        .Where(s => string.IsNullOrEmpty(s) is false)
                                                                        .ToArray();

                                                            var sb = new StringBuilder();

                                                            if (path.StartsWith("/", StringComparison.Ordinal))
                                                            {
                                                                sb.Append("/");
                                                            }

                                                            if (parts.Any())
                                                            {
                                                                sb.Append(string.Join("/", parts));
                                                            }

                                                            // The length check keeps a lone '/' from getting a
                                                            // second slash: for '/', parts is empty, sb holds
                                                            // '/', and the result equals the input.
                                                            if (path.EndsWith("/", StringComparison.Ordinal) && path.Length != 1)
                                                            {
                                                                sb.Append("/");
                                                            }

                                                            var expectedPath = sb.ToString();
                                                            // Paths that are already normal skip the rewrite and
                                                            // the trace message.
                                                            if (path == expectedPath)
                                                            {
                                                                return;
                                                            }

                                                            logger.Trace($"Change path from {path} to {expectedPath}");
                                                            // Only Request.Path is changed, so later middleware
                                                            // and routing see the normalized path; the client is
                                                            // not redirected.
                                                            request.Path = expectedPath;
                                                        }));
    }

    /// <summary>
    /// Runs the cleanup once synchronously at startup, then passes the same action, the interval
    /// and the cts token to StaticPeriodicTask.Run.
    /// </summary>
    public static void UseIntegrityCheck(
        this IApplicationBuilder appBuilder,
        IComponentLogger logger,
        TimeSpan removeOldItemsCheckInterval,
        TimeSpan itemAgeToBeOld,
        CancellationTokenSource cts)
    {
        // Resolved once here, so every run of the closure reuses this instance; GetRequiredService
        // throws if none is registered.
        var dataProvider = appBuilder.ApplicationServices.GetRequiredService<IBoardsDataProvider>();
        Action integrityCheckAction = () => IntegrityCheck(dataProvider, logger, itemAgeToBeOld);
        integrityCheckAction();
        StaticPeriodicTask.Run(integrityCheckAction, removeOldItemsCheckInterval, cts.Token, logger);
    }

    private static void IntegrityCheck(IBoardsDataProvider boardsDataProvider, IComponentLogger logger, TimeSpan itemAgeToBeOld)
    {
        // The cutoff is now minus itemAgeToBeOld as a Unix timestamp; e.g. an age of one day at
        // timestamp 1,000,000 gives 913,600.
        var expirationDate = DateTime.UtcNow.Subtract(itemAgeToBeOld);
        var expirationTimeout = TimeUtils.DateTimeToUnixTimestamp(expirationDate);
        if (boardsDataProvider != null)
        {
            logger.Debug($"Trying to remove board items by timeout {expirationTimeout} seconds ( {expirationDate} )");
            boardsDataProvider.RemoveBoardItemsByLastChangeTimeout(expirationTimeout);
        }
    }

    public static IDisposable? UseMetricsIfDebugMode(this IApplicationBuilder appBuilder) => null;

    /// <summary>
    /// Sets the process-wide HttpClient.DefaultProxy used by clients that do not choose their own
    /// proxy. There are three cases: default settings leave it untouched, no address installs an
    /// empty WebProxy so requests go direct, and otherwise a proxy is built with optional
    /// credentials.
    /// </summary>
    public static void ConfigureProxy(this IApplicationBuilder appBuilder, IConfigDataProvider config, IComponentLogger logger)
    {
        logger.Info("ConfigureProxyUsage: start");
        var proxySectionConfig = config.Proxy;

        if (proxySectionConfig.UseDefaultWebProxySettings)
        {
            logger.Info("ConfigureProxyUsage: using default web proxy settings");
            return;
        }

        var uri = proxySectionConfig.ProxyAddress;
        if (uri == null)
        {
            logger.Info("ConfigureProxyUsage: not using proxy");
            HttpClient.DefaultProxy = new WebProxy();
            return;
        }

        logger.Info($"ConfigureProxyUsage: using proxy '{uri.Authority}'");
        var credentialsInfo = ExtractCredentialsFromProxyUri(uri, logger);
        // BypassOnLocal and BypassList decide which destinations skip the proxy; credentials stay
        // null when the URI carries none.
        var proxy = new WebProxy(uri,
                                 proxySectionConfig.BypassOnLocal,
                                 proxySectionConfig.BypassList,
                                 credentialsInfo);
        HttpClient.DefaultProxy = proxy;

        logger.Info("ConfigureProxyUsage: finish");
    }

    private static ICredentials? ExtractCredentialsFromProxyUri(Uri uri, IComponentLogger logger)
    {
        var userInfo = uri.UserInfo.Split(':');
        // Exactly one colon is required: empty user info, a missing password or a raw colon in the
        // password all yield no credentials.
        if (userInfo.Length != 2)
        {
            logger.Info("ConfigureProxyUsage: proxy credentials are not specified");
            return null;
        }

        logger.Info("ConfigureProxyUsage: using specified credentials for proxy");
        // Unescaping follows the split, so an escaped colon (%3A) can appear inside the user name
        // or the password.
        var userName = Uri.UnescapeDataString(userInfo[0]);
        var password = Uri.UnescapeDataString(userInfo[1]);

        string? domain = null;
        // With exactly one backslash the name splits into domain and user; with none, or several,
        // the whole name stays the user and domain stays null.
        var userNameAndOtherInfo = userName.Split('\\');
        if (userNameAndOtherInfo.Length == 2)
        {
            logger.Info("ConfigureProxyUsage: domain has been extracted from user name");
            domain = userNameAndOtherInfo[0];
            userName = userNameAndOtherInfo[1];
        }

        return new NetworkCredential(userName, password, domain);
    }

    public static void ProtectLogs(
        this IApplicationBuilder appBuilder,
        IConfiguration viisConfiguration,
        IConfiguration certificateManagerConfiguration)
    {
    }
}
