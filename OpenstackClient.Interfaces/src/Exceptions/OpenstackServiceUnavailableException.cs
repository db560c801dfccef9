namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Exception thrown when requested service temporary unavailable.
    /// </summary>
    public class OpenstackServiceUnavailableException : OpenstackException
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackServiceUnavailableException"/>.
        /// </summary>
        public OpenstackServiceUnavailableException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackServiceUnavailableException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackServiceUnavailableException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackServiceUnavailableException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackServiceUnavailableException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackServiceUnavailableException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackServiceUnavailableException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
