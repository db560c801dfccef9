/*
 * Interface with one parameterless operation that applies protection to the database.
 */
namespace ViisLaService.Utilities.DatabaseProtection;


public interface IDatabaseProtectionManager
{
    void ApplyProtection();
}
