/*
 * Extension that points a configuration builder at a fixed common directory and layers each given
 * JSON file onto it.
 */
using Microsoft.Extensions.Configuration;

namespace ViisLaService.ProgramConfig.HostConfig;

public static class ConfigurationBuilderExtensions
{
    public static IConfigurationBuilder LoadConfigurationFromFiles(this IConfigurationBuilder configurationBuilder, string[] files)
    {
        configurationBuilder.SetBasePath("/var/opt/daldario/viis/common");

        foreach (var file in files)
        {
            // Optional, so an absent file is skipped; a file added later overrides keys from
            // earlier ones, and edits are reloaded while running.
            configurationBuilder.AddJsonFile(file, optional: true, reloadOnChange: true);
        }

        return configurationBuilder;
    }
}
