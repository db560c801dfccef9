using System;

namespace Configuration
{
    /// <summary>
    /// Wrapping appsettings configuration reader.
    /// </summary>
    public interface IConfigReader
    {
        /// <summary>
        /// Gets the given key from the appsettings configuration.
        /// If the key is missing then exception should be thrown.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The value of appsettings key.
        /// If <paramref name="key"/> is missing then exception should be thrown.
        /// </returns>
        /// <exception cref="Daldario.VIIS.Serialization.SerializationException">
        /// If <paramref name="key"/> is missing.
        /// </exception>
        string Read(string key);

        /// <summary>
        /// Gets the given key value as array of special type from the appsettings configuration.
        /// If the key is missing then exception should be thrown.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The value of appsettings key as array.
        /// If <paramref name="key"/> is missing then exception should be thrown.
        /// </returns>
        /// <exception cref="Daldario.VIIS.Serialization.SerializationException">
        /// If <paramref name="key"/> is missing.
        /// </exception>
        T[] ReadArray<T>(string key);

        /// <summary>
        /// Subscribe on value changes.
        /// </summary>
        /// <param name="action">
        /// Actve what will be called.
        /// </param>
        /// <returns>
        /// The object which implements <see cref="IDisposable"/> interface and represent the subscribe action.
        /// </returns>
        IDisposable SubscribeOnChanges(Action action);
    }
}
