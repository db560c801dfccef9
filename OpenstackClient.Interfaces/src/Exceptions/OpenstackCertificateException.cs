namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Certificate validation exception
    /// </summary>
    public class OpenstackCertificateException : OpenstackException
    {
        /// <summary>
        /// Creates instance of <see cref="OpenstackCertificateException"/>
        /// </summary>
        public OpenstackCertificateException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackCertificateException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackCertificateException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackCertificateException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackCertificateException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackCertificateException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackCertificateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
