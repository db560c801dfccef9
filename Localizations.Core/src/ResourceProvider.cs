/*
 * Exposes strings from an embedded .resources file as dynamic members, so provider.Title reads the
 * "Title" entry. The constructor checks the embedded resource exists, then builds a
 * ResourceManager over the same prefix_id base name.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Localizations.Core
{
    public class ResourceProvider : DynamicObject
    {
        private readonly ResourceManager _resourceManager;

        public ResourceProvider(string resourceId, Assembly resourcesAssembly, string resourcesFilePrefix)
        {
            // Fails early with a clear exception, since a ResourceManager pointed at a missing
            // resource only fails on its first lookup.
            CheckAssemblyResource(resourceId, resourcesFilePrefix, resourcesAssembly);
            _resourceManager = new ResourceManager(CreateResourcesBaseName(resourceId, resourcesFilePrefix), resourcesAssembly);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = GetString(binder.Name);
            // Always succeeds, so any member name is a valid lookup.
            return true;
        }

        /// <summary>
        /// A missing key yields the key wrapped in percent signs, e.g. "Title" gives "%Title%",
        /// never null.
        /// </summary>
        public string GetString(string key) => _resourceManager.GetString(key) ?? $"%{key}%";

        private void CheckAssemblyResource(string resourceId, string resourcesFilePrefix, Assembly resourcesAssembly)
        {
            var resourceName = $"{resourcesFilePrefix}_{resourceId}.resources".ToLowerInvariant();
            // Case is ignored: the expected name and every manifest name are both lowercased.
            if (!resourcesAssembly.GetManifestResourceNames().Select(i => i.ToLowerInvariant()).ToArray().Contains(resourceName))
                throw new Exception($"Resource '{resourceName}' cannot be found in assembly '{resourcesAssembly.FullName}'");
        }

        private string CreateResourcesBaseName(string resourceId, string resourcesFilePrefix) => $"{resourcesFilePrefix}_{resourceId}";
    }
}
