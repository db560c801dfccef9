/*
 * Chooses the SVM image by ID, its localization, and whether to skip the integrity check.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public class SvmScenarioImageInfo
{
    public string SvmImageId { get; set; }

    public bool SkipCheckIntegrity { get; set; }

    public string Localization { get; set; }
}
