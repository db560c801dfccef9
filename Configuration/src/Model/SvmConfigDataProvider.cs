/*
 * Holds SVM selection, sizing, version and deployment settings.
 */
using System;
using System.Collections.Generic;
using Daldario.Virtualization.Common;

namespace Configuration.Model
{
    public class SvmConfigDataProvider : ISvmConfigDataProvider
    {
        public uint MaxSvmCountToReturn { get; set; }

        public IEnumerable<Version> SupportedSvmVersions { get; set; }

        public uint RAMSize { get; set; }

        public TimeSpan ExpirationInterval { get; set; }

        public AreaLevel AreaFiltrationLevel { get; set; }

        /// <summary>
        /// The only setting that ConfigDataProvider rewrites on each configuration reload; all the
        /// others keep their startup values.
        /// </summary>
        public bool DisableDeployRollback { get; set; }
    }
}
