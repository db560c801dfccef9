/*
 * Empty abstract base for deployment settings, chosen per platform.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Settings;

public abstract class DeploymentSettingsBase
{
}
