namespace OpenstackClient.Exceptions
{
    using System;

    using OpenstackClient.Interfaces;

    /// <summary>
    /// Исключение, выбрасываемое при попытке осуществить действие на отключенном клиенте.
    /// </summary>
    public class OpenstackDisconnectedException : OpenstackException
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackDisconnectedException" />.
        /// </summary>
        public OpenstackDisconnectedException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackDisconnectedException" />.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackDisconnectedException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackDisconnectedException" />.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackDisconnectedException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackDisconnectedException" />.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackDisconnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
