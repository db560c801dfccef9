using System;
using System.Text;
using Daldario.VIIS.Logging;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Virtualization service facade logger.
    /// </summary>
    public static class VirtualizationServiceFacadeLogger
    {
        /// <summary>
        /// Writes a warn to the log.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="infrastructureType">Infrastructure type.</param>
        /// <param name="infrastructureAddress">Infrastructure address.</param>
        /// <param name="message">Message.</param>
        /// <param name="ex">Exception.</param>
        public static void Warn(
            IComponentLogger logger,
            string infrastructureType,
            string infrastructureAddress,
            string message,
            Exception ex = null)
        {
            logger.Warn(GetLogText(infrastructureType, infrastructureAddress, message, ex));
        }

        /// <summary>
        /// Writes a debug to the log.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="infrastructureType">Infrastructure type.</param>
        /// <param name="infrastructureAddress">Infrastructure address.</param>
        /// <param name="message">Message.</param>
        /// <param name="ex">Exception.</param>
        public static void Debug(
            IComponentLogger logger,
            string infrastructureType,
            string infrastructureAddress,
            string message,
            Exception ex = null)
        {
            logger.Debug(GetLogText(infrastructureType, infrastructureAddress, message, ex));
        }

        /// <summary>
        /// Writes a trace to the log.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="infrastructureType">Infrastructure type.</param>
        /// <param name="infrastructureAddress">Infrastructure address.</param>
        /// <param name="message">Message.</param>
        /// <param name="ex">Exception.</param>
        public static void Trace(
            IComponentLogger logger,
            string infrastructureType,
            string infrastructureAddress,
            string message,
            Exception ex = null)
        {
            logger.Trace(GetLogText(infrastructureType, infrastructureAddress, message, ex));
        }

        private static string GetLogText(string infrastructureType, string infrastructureAddress, string message,
            Exception ex = null)
        {
            var sb = new StringBuilder();
            sb.Append(message);
            // Null type or address arguments are written as empty text inside the quotes.
            sb.AppendFormat(" ['{0}', '{1}' (ServiceFacade)]", infrastructureType, infrastructureAddress);
            if (ex != null)
            {
                // The exception goes on its own line after the context, using its ToString, which
                // includes the stack trace and inner exceptions.
                sb.AppendLine();
                sb.Append(ex);
            }

            return sb.ToString();
        }
    }
}
