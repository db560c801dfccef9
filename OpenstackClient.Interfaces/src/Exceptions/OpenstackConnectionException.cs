namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Exceptions thrown there were some connection problems.
    /// </summary>
    public class OpenstackConnectionException : OpenstackException
    {
        /// <summary>
        /// Creates instance of <see cref="OpenstackConnectionException"/>
        /// </summary>
        public OpenstackConnectionException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackConnectionException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackConnectionException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackConnectionException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackConnectionException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackConnectionException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
