namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Unauthorized request exception.
    /// </summary>
    public class OpenstackUnauthorizedException : OpenstackException
    {
        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnauthorizedException"/>.
        /// </summary>
        public OpenstackUnauthorizedException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnauthorizedException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackUnauthorizedException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnauthorizedException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackUnauthorizedException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackUnauthorizedException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackUnauthorizedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
