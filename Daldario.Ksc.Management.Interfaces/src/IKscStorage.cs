using Daldario.Ksc.Management.Model;

namespace Daldario.Ksc.Management.Interfaces;

/// <summary>
/// Represents a storage mechanism for KSC configuration settings.
/// </summary>
/// <remarks>Implementations of this interface are responsible for persisting and retrieving KSC configuration
/// data. The interface defines methods for reading, saving, and deleting configuration information.
/// Thread safety and file access patterns depend on the specific implementation.</remarks>
public interface IKscStorage
{
    /// <summary>
    /// Retrieves the current configuration settings for the KSC.
    /// </summary>
    /// <returns>KSC configuration object containing the active settings.</returns>
    KscConfig GetKscConfig();

    /// <summary>
    /// Saves the specified KSC configuration.
    /// </summary>
    /// <param name="config">The KSC configuration to save. Cannot be null.</param>
    void SaveKsc(KscConfig config);

    /// <summary>
    /// Deletes the saved configuration.
    /// </summary>
    void DeleteKsc();
}
