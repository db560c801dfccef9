/*
 * Base of the model's exceptions: each carries an HTTP status and reports a message that joins its
 * own text with the text of every inner exception.
 */
using System;
using System.Net;
using System.Text;

namespace Daldario.Virtualization.Models.Exceptions
{
    public abstract class VirtualizationException : Exception
    {
        protected VirtualizationException(HttpStatusCode httpStatus, string message, Exception innerException = null)
            : base(message, innerException)
        {
            HttpStatus = httpStatus;
        }

        public HttpStatusCode HttpStatus { get; }

        public override string Message => GetFullMessage();

        /// <summary>
        /// Walks the whole InnerException chain, one line each: outer "A" over inner "B" over "C"
        /// gives "A", "B" and "C" separated by Environment.NewLine.
        /// </summary>
        private string GetFullMessage()
        {
            var msg = new StringBuilder();

            msg.Append(base.Message);

            for (var innerException = InnerException;
                 innerException != null;
                 innerException = innerException.InnerException)
            {
                msg.Append(Environment.NewLine);
                msg.Append(innerException.Message);
            }

            return msg.ToString();
        }
    }
}
