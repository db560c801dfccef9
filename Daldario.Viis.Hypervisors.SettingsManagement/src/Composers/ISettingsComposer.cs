namespace Daldario.Viis.Hypervisors.SettingsManagement.Composers
{
    using System;
    using System.Collections.Generic;

    /// <summary> Interface that every module supporting settings composition should implement. </summary>
    public interface ISettingsComposer
    {
        /// <returns>List of supported setting types that can be composed.</returns>
        IEnumerable<Type> SupportedSettingTypes { get; }

        /// <returns> True if current composer supports this request, 
        /// and all necessary settings are present amongst current settings. </returns>
        bool CanCompose(Type typeOfSettingToCompose, ISettingsProvider withSettingsProvider);

        /// <returns> Composed settings. </returns>
        ISettings Compose(Type typeOfSettingToCompose, ISettingsProvider withSettingsProvider);
    }
}
