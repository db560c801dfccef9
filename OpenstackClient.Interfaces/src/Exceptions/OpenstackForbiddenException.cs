namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Forbidden error exception.
    /// </summary>
    public class OpenstackForbiddenException : OpenstackException
    {
        /// <summary>
        /// Creates instance of <see cref="OpenstackForbiddenException"/>
        /// </summary>
        public OpenstackForbiddenException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackForbiddenException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackForbiddenException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackForbiddenException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackForbiddenException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackForbiddenException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackForbiddenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
