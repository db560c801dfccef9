using System;
using System.Collections.Generic;
using Daldario.Virtualization.Common;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for SVM configuration.
    /// </summary>
    public interface ISvmConfigDataProvider
    {
        /// <summary>
        /// Gets or sets maximum number of SVMs to be returned on a single request using KSVA REST service.
        /// </summary>
        uint MaxSvmCountToReturn { get; set; }

        /// <summary>
        /// Gets or sets the SVM versions we support.
        /// </summary>
        IEnumerable<Version> SupportedSvmVersions { get; set; }

        /// <summary>
        /// Gets or sets the size of RAM allocated for SVM
        /// </summary>
        uint RAMSize { get; set; }

        /// <summary>
        /// Gets or sets expiration interval for SVM timeout.
        /// </summary>
        TimeSpan ExpirationInterval { get; set; }

        /// <summary>
        /// Gets or sets the default SVM filtration level.
        /// </summary>
        AreaLevel AreaFiltrationLevel { get; set; }

        /// <summary>
        /// Gets or sets flag whether to disable SVM deploy rollbacks upon failure.
        /// </summary>
        bool DisableDeployRollback { get; set; }
    }
}
