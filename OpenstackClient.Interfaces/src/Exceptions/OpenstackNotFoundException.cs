namespace OpenstackClient.Exceptions
{
    using System;

    /// <summary>
    /// Exceptions thrown there were some problems.
    /// </summary>
    public class OpenstackNotFoundException : OpenstackException
    {
        /// <summary>
        /// Creates instance of <see cref="OpenstackNotFoundException"/>
        /// </summary>
        public OpenstackNotFoundException()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackNotFoundException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        public OpenstackNotFoundException(string message)
            : this(message, null)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackNotFoundException"/>.
        /// </summary>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackNotFoundException(Exception innerException)
            : base(string.Empty, innerException)
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="OpenstackNotFoundException"/>.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="innerException">Исключение, вызвавшее текущее.</param>
        public OpenstackNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
