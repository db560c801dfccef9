/*
 * Builds NLog's configuration from the Logging:NLog section and records the directory of each file
 * target's log path, exposed as LogDirs. All the work happens once in the constructor; when no
 * targets are configured the list stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Microsoft.Extensions.Configuration;
using NLog;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Targets;

namespace ViisLaService.Utilities.LogsProtection;

public class NLogLogsConfigInfo : ILogsConfigInfo
{
    private readonly List<string> _logDirs;
    public NLogLogsConfigInfo(IConfiguration configuration)
    {
        _logDirs = new List<string>();
        var loggingSection = configuration.GetSection("Logging:NLog")
                                 ?? throw new Exception("NLogLogsConfigInfo: Failed to get NLog section from NLog config");

        var nLogConfig = new NLogLoggingConfiguration(loggingSection);
        var targets = nLogConfig.AllTargets;

        if (!targets.Any())
        {
            return;
        }

        // FileName is a layout, so it is rendered against a dummy event stamped with the current
        // time; a date pattern in the name therefore resolves to today's file.
        var fileTargetFileNames = targets
            .SelectNonDefault<Target, string>(t => t is FileTarget tF
                                               ? tF.FileName.Render(new LogEventInfo { TimeStamp = DateTime.Now })
                                               : null);
        // Only the directory part is kept, e.g. logs/app/service.log gives logs/app; when several
        // targets share a folder, it appears several times.
        var logDirectories = fileTargetFileNames
            .Select(filePath => Path.GetDirectoryName(filePath));

        if (logDirectories.Any())
        {
            _logDirs.AddRange(logDirectories);
        }
    }

    /// <summary>
    /// Returns a new array on each call, so callers cannot change the stored list.
    /// </summary>
    public string[] LogDirs => _logDirs.ToArray();
}
