/*
 * Finds which Keystone API version to use at a given address. The constructor turns the configured
 * KeystoneApiVersion into an exclusive upper bound. GetCurrentApiVersionAsync calls
 * LoadSupportedVersionsAsync, which sends a GET to the root path, merges the version entries and
 * keeps the stable ones in the range [2.0, bound). It then picks the highest of these and accepts
 * it only if it has exactly one self link. If no version qualifies it returns null; HTTP and parse
 * exceptions are logged and rethrown. The HTTP and logging helpers come from ServiceClientBase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Daldario.VIIS.Logging;
using OpenstackClient.Client.Interfaces;
using OpenstackClient.Dto;
using OpenstackClient.Extensions;
using OpenstackClient.Interfaces;
using OpenstackClient.Model;

namespace OpenstackClient.Client
{
    public class KeystoneVersionSelector : ServiceClientBase
    {
        /// <summary>
        /// Exclusive upper limit, one major version above the configured version; it is set only in
        /// the constructor.
        /// </summary>
        private readonly Version _maximumPreferredVersionBound;
        /// <summary>
        /// Inclusive lower limit, so versions below 2.0 are rejected during discovery.
        /// </summary>
        private readonly Version _minimumSupportedVersionBound = new Version(2, 0);

        /// <summary>
        /// The base gets no address, API version, region or settings provider, because each
        /// discovery call passes its own address to CreateHttpClient. Only the HTTP factory and a
        /// child logger are forwarded.
        /// </summary>
        public KeystoneVersionSelector(
            IOpenstackSettingsProvider settingsProvider,
            IHttpExtensionsFactory httpExtensionsFactory,
            IComponentLogger parentLogger)
            : base(address: null, apiVersion: null, regionId: null, settingsProvider: null,
                httpExtensionsFactory: httpExtensionsFactory, logger: parentLogger.CreateChildLogger(typeof(KeystoneVersionSelector)))
        {
            if (string.IsNullOrWhiteSpace(settingsProvider.KeystoneApiVersion))
            {
                throw new ArgumentException("Current supported version is not specified", "KeystoneApiVersion");
            }
            // TrimStart strips every leading 'v', so "v3" becomes "3" and "v3.14" becomes "3.14".
            var cleanApiVersion = settingsProvider.KeystoneApiVersion.TrimStart('v');
            _maximumPreferredVersionBound = CaclulateMaximumPreferredVersion(cleanApiVersion);
        }

        /// <summary>
        /// Returns the highest qualifying version, or null when none qualifies or its self-link
        /// check fails; a null address throws.
        /// </summary>
        public async Task<ServiceVersion> GetCurrentApiVersionAsync(Uri address)
        {
            if(address == null)
            {
                throw new ArgumentNullException("address");
            }
            // Version compares component by component as numbers, so with v3.4 and v3.14 both
            // present, 3.14 ranks first.
            var versionDto = (await LoadSupportedVersionsAsync(address))
                // Select latest version
                .OrderByDescending(v => new Version(v.Id.TrimStart('v')))
                .FirstOrDefault();
            var serviceVersion = versionDto?.ToModel();
            if (serviceVersion == null)
            {
                Logger.Warn($"Keystone service API version hasn't been discovered for {address}");
                return null;
            }
            // A null ServiceLinks gives a null count, which fails the != 1 test. So do zero self
            // links or more than one, and each of these returns null.
            var selfLinksCount = serviceVersion.ServiceLinks?.Count(s => s.RelationType == ServiceRelationType.Self);
            if (selfLinksCount != 1)
            {
                Logger.Warn($"Found {selfLinksCount} self links for stable version {serviceVersion.Id} on {address}");
                return null;
            }
            Logger.Info($"Keystone API will be used with version {serviceVersion.Id} on {address}");
            return serviceVersion;
        }

        /// <summary>
        /// Returns only the stable versions inside the supported range; the array may be empty.
        /// </summary>
        private async Task<ServiceVersionDto[]> LoadSupportedVersionsAsync(Uri address)
        {
            var versions = new List<ServiceVersionDto>();
            var path = "/";
            try
            {
                // The client is created for this call and disposed once the response has been
                // filtered, and no extra processing handlers are attached.
                using (var httpClient = CreateHttpClient(address, null, Enumerable.Empty<MessageProcessingHandler>()))
                {
                    Logger.Info($"Trying to discover Keystone API version on {address}");
                    var response = await GetAsync<KeystoneServiceVersionsDto>(httpClient, path, null)
                        .ConfigureAwait(false);
                    // The root document can hold a single version object, a list of versions, or
                    // both; every one that is present is merged.
                    if(response.Version != null)
                    {
                        versions.Add(response.Version);
                    }
                    if (response.Versions?.Values?.Any() == true)
                    {
                        versions.AddRange(response.Versions.Values);
                    }
                    // With a configured "v3" the bound is 4.0, so v2.0 and v3.14 pass the range
                    // check while v1.0 and v4.0 are logged as unsupported. Only the exact status
                    // "stable" is kept; a version that is in range but not stable is dropped
                    // without a log entry.
                    var supportedVersions = versions.Where(v =>
                    {
                        var version = new Version(v.Id.TrimStart('v'));
                        var isSupported = _minimumSupportedVersionBound <= version
                            && version < _maximumPreferredVersionBound;
                        if (!isSupported)
                        {
                            Logger.Info($"Got unsupported API version {v.Id} for Keystone service on {address}");
                        }
                        return (v.Status == "stable" && isSupported);
                    }).ToArray();
                    // An empty result is returned, not thrown, and the caller then returns null.
                    if (!supportedVersions.Any())
                    {
                        Logger.Warn($"No supported versions available for Keystone service on {address}");
                    }
                    return supportedVersions;
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged, and "throw;" rethrows it with its original
                // stack.
                Logger.Error($"Cannot select version of Keystone API on {address}: {e}");
                throw;
            }
        }

        /// <summary>
        /// Only the part before the first dot is parsed: "3.14" gives 3 and so Version(4, 0). A
        /// major part that is not an integer throws ArgumentException, which fails the constructor.
        /// </summary>
        private Version CaclulateMaximumPreferredVersion(string cleanApiVersion)
        {
            int majorVersion;
            if (int.TryParse(cleanApiVersion.Split('.').First(), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out majorVersion))
            {
                return new Version(majorVersion + 1, 0);
            }
            throw new ArgumentException("Keystone api version is not correct");
        }
    }
}
