namespace OpenstackClient.Interfaces.Exceptions
{
    using System;

    using OpenstackClient.Exceptions;

    /// <summary>
    /// Unsupported keystone api version exception.
    /// </summary>
    public class OpenstackUnsupportedKeystoneApiVersionException : OpenstackException
    {
        /// <summary>
        /// Creates instance of <see cref="OpenstackUnsupportedKeystoneApiVersionException"/>
        /// </summary>
        public OpenstackUnsupportedKeystoneApiVersionException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnsupportedKeystoneApiVersionException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackUnsupportedKeystoneApiVersionException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnsupportedKeystoneApiVersionException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackUnsupportedKeystoneApiVersionException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnsupportedKeystoneApiVersionException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackUnsupportedKeystoneApiVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
