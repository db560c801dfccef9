/*
 * Configures NLog from an in-memory section with one Memory target and one rule, then logs through
 * a child logger and reads what the target kept.
 */
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using NLog.Targets;
using Xunit;

namespace IntegrationServer.Tests.Foundation;

public class LoggingTests
{
    private static IConfigurationSection NLogSection(string minLevel) => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Logging:NLog:targets:ServiceLog:type"] = "Memory",
            ["Logging:NLog:targets:ServiceLog:layout"] = "${level}|${logger}|${message}",
            ["Logging:NLog:rules:0:logger"] = "*",
            ["Logging:NLog:rules:0:minLevel"] = minLevel,
            ["Logging:NLog:rules:0:writeTo"] = "ServiceLog"
        })
        .Build()
        .GetSection("Logging:NLog");

    [Fact]
    public void ChildLoggerMessageReachesTheNamedTargetWithItsLevelAndNames()
    {
        // The Microsoft factory lets Trace through, so only the NLog rule at Debug filters; that
        // is why the Trace line is dropped and TraceEnabled is false.
        using var provider = new LoggersProvider(LoggerFactory.Create(b => b.SetMinimumLevel(LogLevel.Trace).AddNLog()),
            NLogSection("Debug"));
        var child = provider.CreateDefaultLogger().CreateChildLogger<LoggingTests>("host-1");

        child.Warn("inventory {\"vm\": 1}");
        child.Trace("not written");

        // NLog's configuration is process-wide, so the target is found through LogManager.
        var target = NLog.LogManager.Configuration!.FindTargetByName<MemoryTarget>("ServiceLog");
        Assert.Equal(new[] { $"Warn|{typeof(LoggingTests).FullName}|[host-1] inventory {{\"vm\": 1}}" }, target.Logs);
        Assert.False(child.TraceEnabled);
        Assert.True(child.DebugEnabled);
    }
}
