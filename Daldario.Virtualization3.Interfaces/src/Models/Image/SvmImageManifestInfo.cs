/*
 * Manifest data for an SVM image: its version, size, per-language vendor text, and one file entry
 * per image file type.
 */
using Daldario.Viis.Hypervisors.ImageValidation;

using System;
using System.Collections.Generic;

namespace Daldario.Virtualization3.Interfaces.Models.Image;

public class SvmImageManifestInfo
{
    public Version SvmVersion { get; set; }

    public long ImageSize { get; set; }

    /// <summary>
    /// Keyed by language string; look up the entry matching SvmScenarioImageInfo.Localization.
    /// </summary>
    public Dictionary<string, SvmImageVendorInfo> LanguageToVendorInfo { get; set; }

    public Dictionary<ImageFileType, SvmImageFileInfo> ImageTypeToFileInfo { get; set; }
}
