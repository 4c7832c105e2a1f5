/*
 * Exception for Obdevo configuration problems that carries either a wrapped cause or a message key
 * with detail text.
 */
using System;

namespace Obdevo.Exceptions
{
    public class ObdevoConfigException : Exception
    {
        public ObdevoConfigException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// This overload passes nothing to the base, so Message is the default exception text;
        /// TestConfig puts the server's error line in MessageKey.
        /// </summary>
        public ObdevoConfigException(string messageKey, string detail, string extraMessage = null)
        {
            MessageKey = messageKey;
            Detail = detail;
            ExtraMessage = extraMessage;
        }

        public string MessageKey { get; }
        public string Detail { get; }
        public string ExtraMessage { get; set; }
    }
}
