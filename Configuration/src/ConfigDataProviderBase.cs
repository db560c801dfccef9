/*
 * Supplies the shared read-and-parse helpers for settings providers. Each helper fetches a raw
 * string from the IConfigReader, parses it, and returns a caller-given default when the value is
 * blank or malformed. A warning is logged only when a non-blank value fails to parse. Required
 * string keys are collected in a list of missing names, which a derived class checks once, after
 * all its reads, through ThrowIfNotAllNecessaryKeysAreSet. Path values are turned into fully
 * qualified paths, and a malformed one causes an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.ErrorHandling;
using Daldario.VIIS.Logging;

namespace Configuration
{
    public abstract class ConfigDataProviderBase
    {
        /// <summary>
        /// Becomes false on the first required key found empty and is never reset, so a single
        /// missing key makes the final check throw.
        /// </summary>
        private bool _allNecessaryKeysAreSet;
        /// <summary>
        /// Keys are appended in read order; a key that is read twice while missing appears twice in
        /// the error message.
        /// </summary>
        private readonly List<string> _missingKeysList;

        protected readonly IComponentLogger Logger;
        protected readonly IConfigReader ConfigReader;

        public ConfigDataProviderBase(IConfigReader configReader, IComponentLogger parentLogger)
        {
            Invariant.IsNotNull(configReader, nameof(configReader));
            Invariant.IsNotNull(parentLogger, nameof(parentLogger));
            // The logger is used as given; ConfigDataProvider passes in its own child logger.
            Logger = parentLogger;

            ConfigReader = configReader;
            _allNecessaryKeysAreSet = true;
            _missingKeysList = new List<string>();
        }

        /// <summary>
        /// Returns the default when the key is absent or its value is not a boolean.
        /// </summary>
        protected bool ReadParamFromConfig(string keyName, bool defaultValue)
        {
            string stringValue = ConfigReader.Read(keyName);
            return ParseValue(keyName, stringValue, defaultValue);
        }

        protected TEnum ReadEnumParamFromConfig<TEnum>(string keyName, TEnum defaultValue) where TEnum : struct
        {
            string stringValue = ConfigReader.Read(keyName);
            return ParseEnumValue(keyName, stringValue, defaultValue);
        }

        /// <summary>
        /// Reads the key as required, so an empty value is recorded as missing and null is
        /// returned. A non-empty value is converted to a full path; if it is malformed, the key and
        /// value are logged and the exception is rethrown, which stops construction at once.
        /// </summary>
        protected string ReadAndValidatePathFromConfig(string keyName, bool ignoreInvalidCharacters = false)
        {
            string stringValue = ReadParamFromConfig(keyName, null, true);

            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            try
            {
                return CheckAndConvertToValidPath(stringValue, ignoreInvalidCharacters);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Path format in '{keyName}' parameter is not valid for value path '{stringValue}'");
                throw;
            }
        }

        /// <summary>
        /// Optional key: only values the Uri constructor accepts as absolute URIs are returned, and
        /// anything else is logged as a warning and gives null. A whitespace-only value passes the
        /// empty check, fails to parse and returns null without a warning.
        /// </summary>
        protected Uri ReadAndValidateUriFromConfig(string keyName)
        {
            string stringValue = ConfigReader.Read(keyName);

            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }

            try
            {
                return new Uri(stringValue);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(stringValue))
                {
                    Logger.Warn(ex, $"Can't parse '{keyName}' string value '{stringValue}'. Using null as default value.");
                }
            }

            return null;
        }

        /// <summary>
        /// The default is returned only when a required key is empty; in every other case the
        /// reader's raw value is returned, even if it is empty.
        /// </summary>
        protected string ReadParamFromConfig(string keyName, string defaultValue, bool isNecessary = false)
        {
            string stringValue = ConfigReader.Read(keyName);
            if (isNecessary && string.IsNullOrEmpty(stringValue))
            {
                _allNecessaryKeysAreSet = false;
                _missingKeysList.Add(keyName);
                return defaultValue;
            }

            return stringValue;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any letter case and ignores surrounding
        /// whitespace. For example, "yes" logs a warning and returns the default.
        /// </summary>
        protected bool ParseValue(string keyName, string stringValue, bool defaultValue)
        {
            if (bool.TryParse(stringValue, out bool value))
            {
                return value;
            }
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                Logger.Warn($"Can't parse '{keyName}' string value '{stringValue}'");
            }

            return defaultValue;
        }

        /// <summary>
        /// Enum.TryParse accepts case-sensitive names, numeric strings, and comma-separated names
        /// that combine flags.
        /// </summary>
        protected TEnum ParseEnumValue<TEnum>(string keyName, string stringValue, TEnum defaultValue) where TEnum : struct
        {
            if (!Enum.TryParse(stringValue, out TEnum value))
            {
                if (!string.IsNullOrWhiteSpace(stringValue))
                {
                    Logger.Warn($"Can't parse '{keyName}' string value '{stringValue}'");
                }
                return defaultValue;
            }
            return value;
        }

        protected uint ReadParamFromConfig(string keyName, uint defaultValue)
        {
            string stringValue = ConfigReader.Read(keyName);
            return ParseValue(keyName, stringValue, defaultValue);
        }

        /// <summary>
        /// Parses with the invariant culture, so the result does not depend on the machine locale.
        /// For example, "-5" and "4294967296" both fail, log a warning and give the default.
        /// </summary>
        protected uint ParseValue(string keyName, string stringValue, uint defaultValue)
        {
            if (uint.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint value))
            {
                return value;
            }
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                Logger.Warn($"Can't parse '{keyName}' string value '{stringValue}'");
            }

            return defaultValue;
        }

        /// <summary>
        /// Trims the value, resolves it against the current directory if relative, and replaces
        /// alternate separators with the primary one; on Windows, "C:/data/main.db" becomes
        /// "C:\data\main.db". Unless ignoreInvalidCharacters is set, each segment below the root is
        /// checked against Path.GetInvalidFileNameChars, so on Windows a segment such as "*.log"
        /// throws. Failures are thrown as plain Exception with a short message.
        /// </summary>
        protected string CheckAndConvertToValidPath(string value, bool ignoreInvalidCharacters = false)
        {
            string fullPath = Path.GetFullPath(value.Trim()).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            if (!Path.IsPathFullyQualified(fullPath)) { throw new Exception("Path is not FullyQualified"); }
            string? root = Path.GetPathRoot(fullPath);
            if (string.IsNullOrWhiteSpace(root))
            {
                throw new Exception("No root found");
            }
            var paths = Path.GetRelativePath(root, fullPath)
                .Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

            if (!ignoreInvalidCharacters)
            {
                var invalidFileNameChars = Path.GetInvalidFileNameChars();
                if (paths.Any(p => p.IndexOfAny(invalidFileNameChars) != -1))
                {
                    throw new Exception("Invalid character found.");
                }
            }

            return fullPath;
        }

        /// <summary>
        /// Call once, after all reads. Logs at Trace level, then throws one Exception that lists
        /// every missing key, joined with ", ".
        /// </summary>
        protected void ThrowIfNotAllNecessaryKeysAreSet()
        {
            if (!_allNecessaryKeysAreSet)
            {
                string message = "Some necessary config keys are not found in config file: " + string.Join(", ", _missingKeysList.ToArray());
                Logger.Trace(message);
                throw new Exception(message);
            }
        }
    }
}
