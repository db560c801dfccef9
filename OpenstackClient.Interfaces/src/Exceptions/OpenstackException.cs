namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Exceptions thrown there were some unspecified problems.
    /// </summary>
    public class OpenstackException : Exception
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackException"/>.
        /// </summary>
        public OpenstackException()
            : this(string.Empty, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackException(Exception innerException)
            : this(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
