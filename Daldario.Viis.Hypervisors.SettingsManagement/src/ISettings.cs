namespace Daldario.Viis.Hypervisors.SettingsManagement
{
    using System.Collections.Generic;

    ///<summary> Interface of any settings. <br></br>
    /// Settings can be of two kind:
    /// <list type="bullet">
    ///     <item>
    ///     <term>Simplex</term><description>Any settings deriving from SimplexSettings abstract class.
    ///     Such settings supply composite module with data.</description>
    ///     </item>
    ///     <item>
    ///     <term>Complex</term><description>Any settings deriving from ComplexSettings abstract class.
    ///     Such settings are created by composite module as composition of other settings.</description>
    ///     </item>
    /// </list>
    /// </summary>
    /// <see cref="SimplexSettings"/>
    /// <see cref="ComplexSettings"/>
    public interface ISettings
    {
        /// <summary>
        /// Says whether this object contains settings of exactly the given type.
        /// </summary>
        bool HasSettingsOfType<TSettings>() where TSettings : ISettings;

        /// <summary>
        /// Throws InvalidOperationException when HasSettingsOfType would return false.
        /// </summary>
        TSettings ExtractSettingsOfType<TSettings>() where TSettings : ISettings;
    }

    /// <summary> Provides settings of requested type.</summary>
    public interface ISettingsProvider : IEnumerable<ISettings>
    {
        /// <returns>Requested settings</returns>
        /// <exception cref="InvalidOperationException">Settings of required type are not present.</exception>
        T GetSettings<T>() where T : class, ISettings;

        /// <returns>Whether settings of required type are present.</returns>
        bool AreSettingsPresent<T>() where T : class, ISettings;
    }
}
