/*
 * Loads the invariant-culture entries of the assembly's Properties.Resources set once, in the
 * static constructor, and wraps each in a KvmScript keyed by a file name derived from its resource
 * key. Callers reach the shared instance through GetInstance, then look scripts up by file name or
 * enumerate them.
 */
using Daldario.Viis.Hypervisors.Common.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;

namespace Daldario.Viis.Hypervisors.Kvm.Scripts
{
    public class KvmScriptsContainer : IEnumerable<KvmScript>
    {
        private static readonly KvmScriptsContainer SingleScriptsContainerInstance;
        private readonly Dictionary<string, KvmScript> _scriptsDictionary;

        static KvmScriptsContainer()
        {
            SingleScriptsContainerInstance = new KvmScriptsContainer(InitializeKvmScriptsDictionary());
        }

        public static KvmScriptsContainer GetInstance()
        {
            return SingleScriptsContainerInstance;
        }

        private KvmScriptsContainer(Dictionary<string, KvmScript> scriptsDictionary)
        {
            _scriptsDictionary = scriptsDictionary;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a file name not in the set.
        /// </summary>
        public KvmScript this[string scriptFileName] => _scriptsDictionary[scriptFileName];

        public IEnumerator<KvmScript> GetEnumerator() => (IEnumerator<KvmScript>)_scriptsDictionary.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static Dictionary<string, KvmScript> InitializeKvmScriptsDictionary()
        {
            var kvmScriptsType = typeof(KvmScriptsContainer);
            string properties_Resources_Qualifier = kvmScriptsType.Namespace + ".Properties.Resources";
            // Each lambda captures its own entry, so each OpenContentStream call wraps that
            // entry's byte array in a new MemoryStream. Two keys yielding the same file name make
            // ToDictionary throw during type initialization.
            return new ResourceManager(properties_Resources_Qualifier, kvmScriptsType.Assembly)
                .GetResourceSet(CultureInfo.InvariantCulture, true, true)
                .Cast<DictionaryEntry>()
                .ToList()
                .Select(resourceEntry => new KvmScript(ConvertToScriptFileName(resourceEntry.Key.ToString()), () => new MemoryStream((byte[])resourceEntry.Value)))
                .ToDictionary(kvmScript => kvmScript.FileName, kvmScript => kvmScript);
        }

        private static string ConvertToScriptFileName(string scriptResourceId)
        {
            // Takes the text after the last underscore, so "get_vm_state_sh" gives "sh"; with no
            // underscore, LastIndexOf returns -1 and the whole id becomes the extension.
            var fileExtension = scriptResourceId[(scriptResourceId.LastIndexOf('_') + 1)..];
            var fileName = scriptResourceId.TrimSubstringAfterLast('_').TrimEnd('_');
            return $"{fileName}.{fileExtension}";
        }
    }
}
