/*
 * Wraps IConfiguration for the settings providers. String and array reads first check that the key
 * exists, comparing case-insensitively against every flattened entry, and log a warning when it
 * does not. Reload notification is offered as a disposable subscription.
 */
using System;
using System.Linq;
using Common.ErrorHandling;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;

namespace Configuration
{
    public class ConfigReader : IConfigReader
    {
        private readonly IConfiguration _configuration;
        private readonly IComponentLogger _logger;

        public ConfigReader(IConfiguration configuration, IComponentLogger parentLogger)
        {
            Invariant.IsNotNull(configuration, nameof(configuration));
            Invariant.IsNotNull(parentLogger, nameof(parentLogger));

            _configuration = configuration;
            _logger = parentLogger.CreateChildLogger(GetType());
        }

        public IDisposable SubscribeOnChanges(Action action)
        {
            // ChangeToken.OnChange takes a fresh reload token after each change, so the action
            // runs on every reload until the returned handle is disposed.
            return ChangeToken.OnChange(() => _configuration.GetReloadToken(), (object _) => action.Invoke(), null);
        }

        public string Read(string key)
        {
            // AsEnumerable walks every flattened entry, so each read scans the whole
            // configuration.
            if (_configuration.AsEnumerable().Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)))
            {
                return _configuration[key];
            }

            _logger.Warn($"Key '{key}' not found in AppSettings");
            // Absent keys yield an empty string, which the parsing helpers treat as blank and
            // replace with their defaults.
            return string.Empty;
        }

        public T[] ReadArray<T>(string key)
        {
            if (_configuration.AsEnumerable().Any(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)))
            {
                // Binds child entries such as "key:0" and "key:1" into an array.
                return _configuration.GetSection(key).Get<T[]>();
            }

            _logger.Warn($"Section key '{key}' not found in AppSettings");
            return null;
        }
    }
}
