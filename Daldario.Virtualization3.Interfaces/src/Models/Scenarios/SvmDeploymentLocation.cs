/*
 * Identifies a deployment location by ID.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Scenarios;

public class SvmDeploymentLocation
{
    public string Id { get; set; }
}
